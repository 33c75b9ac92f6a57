/*
 * Shows a mission's text and picture in a dialog. If the dialog is active when Init runs, it
 * closes itself after three seconds; the close button also closes it.
 */
using UnityEngine;
using System.Collections;

public class MissionInfoDialog : DialogView
{
    public tk2dTextMesh MissionDescription;
    public tk2dSprite MissionSprite;
    public tk2dUIItem closeButton;

    public void Init( string missionText, string artAsset, tk2dSpriteCollectionData artSet = null )
    {
        if ( gameObject.activeInHierarchy )
        {
            // The coroutine is started by its name string, so that string must match the method
            // name. It only runs while the object is active in the hierarchy.
            StartCoroutine( "WaitToClose" );
        }

        if ( closeButton != null )
        {
            closeButton.OnClick += CloseButton_OnClick;
        }        

        this.MissionDescription.text = missionText;

        if ( artSet == null )
        {
            this.MissionSprite.SetSprite( artAsset );   
        }
        else
        {
            // Art from a separate collection is shrunk to 40% of its current scale and moved 30
            // units left of its current position.
            MissionSprite.SetSprite( artSet, artAsset );
            MissionSprite.scale *= 0.4f;
            MissionSprite.transform.localPosition += new Vector3( -30.0f, 0f, 0f );
        }
    }

    private IEnumerator WaitToClose()
    {
        yield return new WaitForSeconds( 3.0f );

        Close();
    }

    protected void CloseButton_OnClick()
    {
        Close();
    }
}
