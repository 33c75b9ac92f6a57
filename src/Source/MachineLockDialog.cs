/*
 * Shows a locked-machine message with one action button, sizing the background and moving the
 * title and button to fit the body text. Init sets the text, then measures renderer bounds to work
 * out the new background height and the offsets. A button click closes the dialog, runs
 * ClickAction if one is set, and then clears it.
 */
using System;
using UnityEngine;

public class MachineLockDialog : DialogView
{
    public tk2dSlicedSprite Background;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dUIItem ActionButton;
    
    private Action ClickAction;
    private bool CloseOnAction;

    // set by code
    private float DefaultWidth = 583f;
    private float DefaultHeight = 250f;
    
    private float TitleOffset = 20f;
    private float PaddingHeight = 150f;

    void Start()
    {
        ActionButton.OnClick += ActionButton_Click;
    }

    public void Init(string text)
    {
        float dimensionsY = this.PaddingHeight;
        float offsetY = 0f;
        // Height of the body before the new text is set; Init compares it with the new height to
        // see how much the text grew.
        float originalSize = this.BodyText.GetComponent<Renderer>().bounds.size.y;

        this.BodyText.text = text;
        offsetY += this.TitleOffset;

        TitleText.Commit();
        BodyText.Commit();

        // work around auto resize issue by enlarging the background for initial
        // text calculations and then resizing it to fit at the end
        this.Background.dimensions = new Vector2(100f, 100f);

        // With the background at 100 by 100 units, 100 divided by its rendered size converts world
        // size back to dimension units; for example, a rendered height of 50 gives a factor of 2.
        float width = this.Background.GetComponent<Renderer>().bounds.size.x;
        float widthInverseScale = 100f / width;

        float height = this.Background.GetComponent<Renderer>().bounds.size.y;
        float heightInverseScale = 100f / height;

        float titleSize = this.TitleText.GetComponent<Renderer>().bounds.size.y;

        float size = this.BodyText.GetComponent<Renderer>().bounds.size.y;

        float totalSize = (titleSize + size) * heightInverseScale;
        // Background height is the fixed padding plus the title offset plus the title and body
        // heights in dimension units; for example, 150 + 20 + (10 + 30) * 2 = 250.
        float realHeight = dimensionsY + offsetY + totalSize;

        // adjust background height
        this.Background.dimensions = new Vector2(this.DefaultWidth, realHeight);

        // Half the growth of the body text plus the title height; the title moves up and the
        // button moves down by this amount, divided by lossyScale to turn world size into local
        // units.
        float titleOffset = (size - originalSize) * 0.5f + titleSize;
        float buttonOffset = (size - originalSize) * 0.5f + titleSize;

        this.TitleText.transform.localPosition = new Vector3(
            this.TitleText.transform.localPosition.x,
            this.TitleText.transform.localPosition.y + titleOffset * (1f / this.TitleText.transform.lossyScale.y),
            this.TitleText.transform.localPosition.z
        );

        this.BodyText.transform.localPosition = new Vector3(
            this.BodyText.transform.localPosition.x,
            this.BodyText.transform.localPosition.y - offsetY,
            this.BodyText.transform.localPosition.z
        );

        this.ActionButton.transform.localPosition = new Vector3(
            this.ActionButton.transform.localPosition.x,
            this.ActionButton.transform.localPosition.y - buttonOffset * (1f / this.ActionButton.transform.lossyScale.y),
            this.ActionButton.transform.localPosition.z
        );
    }

    private void ActionButton_Click()
    {
        this.Trigger(this.ClickAction, true, true);
    }

    private void Trigger(Action action, bool actionClick, bool close = true)
    {
        if (close)
        {
            // The dialog closes before the action runs.
            Close();
        }

        if (action != null)
        {
            action();
        }

        // Cleared after each click, so a set action runs at most once.
        this.ClickAction = null;
    }
}
