/*
 * Message dialog with two modes: a single action button with an optional X button, or a left and
 * right pair with custom labels. Each Init variant shows the matching buttons and stores its
 * callbacks, then InitInternal sizes the background to the text and shifts the title, body and
 * buttons to fit. Clicks go through Trigger, which closes the dialog when requested and then runs
 * the callback; the X button only closes. Callbacks are added with +=, and InitInternal moves
 * elements relative to where they currently are.
 */
using System;
using UnityEngine;

/// <summary>
/// Attached to: GenericDialogPanel
/// </summary>
public class GenericDialog : DialogView
{
    public tk2dSlicedSprite Background;
    public tk2dTextMesh TitleText;
    public tk2dTextMesh BodyText;
    public tk2dUIItem ActionButton;
    public tk2dUIItem LeftButton;
    public tk2dUIItem RightButton;
    public tk2dUIItem XButton;

    /// <summary>
    /// Multicast delegates filled by Init; a later Init on the same instance adds to them rather
    /// than replacing them.
    /// </summary>
    private System.Action ClickAction;
    private System.Action ClickLeft;
    private System.Action ClickRight;
    /// <summary>
    /// Applies to the action, left and right buttons. The X button ignores it and always closes.
    /// </summary>
    private bool CloseOnAction;


    /// <summary>
    /// A value of zero is replaced by 20 in InitInternal.
    /// </summary>
    public float TitleOffset;
    /// <summary>
    /// A value of zero is replaced by 150 in InitInternal.
    /// </summary>
    public float PaddingHeight;
    private float DefaultWidth = 580f;//Should be 600f - however, with our clipping, need to add 20


    private void Start()
    {
        XButton.OnClick += XButton_Click;
        ActionButton.OnClick += ActionButton_Click;
        LeftButton.OnClick += LeftButton_Click;
        RightButton.OnClick += RightButton_Click;
    }

    /// <summary>
    /// Single-button mode: hides the left and right buttons and shows the X button only when asked.
    /// </summary>
    public void Init(string title, string text, System.Action onAction, bool showXButton = false, bool closeOnAction = true)
    {
		if (LeftButton != null && LeftButton.gameObject != null)
		{
        	LeftButton.gameObject.SetActive(false);
		}
		if (RightButton != null && RightButton.gameObject != null)
		{
        	RightButton.gameObject.SetActive(false);
		}

        InitInternal(title, text);

        if (onAction != null)
        {
            ClickAction += onAction;
        }

        XButton.gameObject.SetActive(showXButton);

        CloseOnAction = closeOnAction;
    }

    /// <summary>
    /// Two-button mode: hides the X and action buttons. A label is set only when it is non-null and
    /// the button has a text mesh.
    /// </summary>
    public void Init(string title, string text, System.Action leftOption, System.Action rightOption, string leftLabel = "OK", string rightLabel = "Close", bool closeOnAction = true)
    {
		if (LeftButton != null && LeftButton.gameObject != null)
		{
			LeftButton.gameObject.SetActive(true);
			var leftText = LeftButton.gameObject.GetComponentInChildren<tk2dTextMesh>();
			
			if (leftText != null && leftLabel != null)
			{
				leftText.text = leftLabel;
			}
		}

		if (RightButton != null && RightButton.gameObject != null)
		{
			RightButton.gameObject.SetActive(true);
			var rightText = RightButton.gameObject.GetComponentInChildren<tk2dTextMesh>();
			
			if (rightText != null && rightLabel != null)
			{
				rightText.text = rightLabel;
			}
		}

        if (XButton != null && XButton.gameObject != null)
        {
            XButton.gameObject.SetActive(false);
        }

        if (ActionButton != null && ActionButton.gameObject != null)
        {
            ActionButton.gameObject.SetActive(false);
        }

        InitInternal(title, text);

        if (leftOption != null)
        {
            ClickLeft += leftOption;        
        }

        if (rightOption != null)
        {
            ClickRight += rightOption;
        }

        CloseOnAction = closeOnAction;
    }

    /// <summary>
    /// Sizes the background to fit the new text and shifts the title, X button, body and lower
    /// buttons by how much the body text grew.
    /// </summary>
    private void InitInternal(string title, string text)
    {
        if (TitleOffset == 0)
        {
            TitleOffset = 20;
        }
        
        if (PaddingHeight == 0)
        {
            PaddingHeight = 150;
        }      

        // Measure BodyText before setting the new text
        var paddingBodyTop = BodyText.GetComponent<Renderer>().bounds.size.y;

        // Offset the title if we have a title
        var localTitleOffset = 0f;
        // Any title other than the empty string, null included, pushes the body down by
        // TitleOffset.
        if (title != string.Empty)
        {
            localTitleOffset += TitleOffset;
        }

        // Set TitleText & BodyText
        TitleText.text = title;
        BodyText.text = text;
        TitleText.Commit();
        BodyText.Commit();

        // Reset the background to a known size to measure its scale
        Background.dimensions = new Vector2(100f, 100f);

        // A 100x100 background gives the ratio of sprite dimensions to rendered height. For
        // example, a render height of 2 units gives a ratio of 50.
        var initialHeight = Background.GetComponent<Renderer>().bounds.size.y;
        var ratio = 100f / initialHeight;

        // Initial text bound measurements
        var titleSize = TitleText.GetComponent<Renderer>().bounds.size.y;
        var bodySize = BodyText.GetComponent<Renderer>().bounds.size.y;

        // Make sure background fills the size with padding
        var bgHeight = (bodySize + titleSize) * ratio + PaddingHeight + localTitleOffset;
            Background.dimensions = new Vector2(DefaultWidth, bgHeight);

        var localChange = bodySize - paddingBodyTop;

        // The title and X button move up, and the action, left and right buttons move down, by
        // half the body growth plus the title height. Dividing by lossyScale.y converts this
        // world-space amount to local units.
        var titleDelta = localChange / 2.0f + titleSize;
        var moveDelta = localChange / 2.0f + titleSize;
            // Offset the title back up to cancel out height extension from top
            TitleText.transform.localPosition = new Vector3(TitleText.transform.localPosition.x, TitleText.transform.localPosition.y + (titleDelta * (1 / TitleText.transform.lossyScale.y)), TitleText.transform.localPosition.z);
        // The body moves down by TitleOffset in local units, with no scale conversion.
        BodyText.transform.localPosition = new Vector3(BodyText.transform.localPosition.x, BodyText.transform.localPosition.y - localTitleOffset, BodyText.transform.localPosition.z);
        XButton.transform.localPosition = new Vector3(XButton.transform.localPosition.x, XButton.transform.localPosition.y + (moveDelta * (1 / XButton.transform.lossyScale.y)), XButton.transform.localPosition.z);
        if (ActionButton != null && ActionButton.gameObject != null)
        {
            ActionButton.transform.localPosition = new Vector3(ActionButton.transform.localPosition.x, ActionButton.transform.localPosition.y - (moveDelta * (1 / ActionButton.transform.lossyScale.y)), ActionButton.transform.localPosition.z);
        }
        if (LeftButton != null && LeftButton.gameObject != null)
        {
            LeftButton.transform.localPosition = new Vector3(LeftButton.transform.localPosition.x, LeftButton.transform.localPosition.y - (moveDelta * (1 / LeftButton.transform.lossyScale.y)), LeftButton.transform.localPosition.z);
        }
        if (RightButton != null && RightButton.gameObject != null)
        {
            RightButton.transform.localPosition = new Vector3(RightButton.transform.localPosition.x, RightButton.transform.localPosition.y - (moveDelta * (1 / RightButton.transform.lossyScale.y)), RightButton.transform.localPosition.z);
        }
    }

    private void XButton_Click()
    {
        Trigger(null);
    }

    private void ActionButton_Click()
    {
        Trigger(ClickAction, CloseOnAction);
    }

    private void LeftButton_Click()
    {
        Trigger(ClickLeft, CloseOnAction);
    }

    private void RightButton_Click()
    {
        Trigger(ClickRight, CloseOnAction);
    }

    /// <summary>
    /// Closes first when close is true, then runs the action if there is one. The X button passes a
    /// null action with the default close of true.
    /// </summary>
    private void Trigger(System.Action action, bool close = true)
    {
        if (close)
        {
            Close();
        }

        if (action != null)
        {
            action();
        }
    }
}
