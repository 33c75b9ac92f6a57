/*
 * Fills one info row, made of an icon and up to four text meshes, from the strings passed to
 * SetInfo. Each assigned element is shown with its new sprite or text when its string is
 * non-empty, and hidden when its string is empty. Fields left unassigned (null) are skipped, so a
 * prefab can wire only some of them.
 */
using UnityEngine;

public class TournamentInfoLines : MonoBehaviour
{
    public tk2dSprite   Icon;
    public tk2dTextMesh Text1;
    public tk2dTextMesh Text2;
    public tk2dTextMesh Text3;
    public tk2dTextMesh Text4;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Every argument defaults to empty, so a call such as SetInfo(name, title) shows the icon and
    /// Text1 and hides Text2 through Text4.
    /// </summary>
    public void SetInfo(string icon = "", string text1 = "", string text2 = "", string text3 = "", string text4 = "")
    {
        if(Icon != null)
        {
            // An empty name hides the icon instead of passing it to SetSprite. A hidden icon is
            // reactivated when a later call supplies a name.
            if(icon != string.Empty)
            {
                Icon.gameObject.SetActive(true);
                Icon.SetSprite(icon);
            }
            else
                Icon.gameObject.SetActive(false);
        }
        
        // Each text slot follows the same rule on its own. A slot given an empty string on a later
        // call is hidden rather than left showing its earlier text.
        if(Text1 != null)
        {
            if(text1 != string.Empty)
            {
                Text1.gameObject.SetActive(true);
                Text1.text = text1;
            }
            else
                Text1.gameObject.SetActive(false);
        }
        
        if(Text2 != null)
        {
            if(text2 != string.Empty)
            {
                Text2.gameObject.SetActive(true);
                Text2.text = text2;
            }
            else
                Text2.gameObject.SetActive(false);
        }
        
        if(Text3 != null)
        {
            if(text3 != string.Empty)
            {
                Text3.gameObject.SetActive(true);
                Text3.text = text3;
            }
            else
                Text3.gameObject.SetActive(false);
        }
        
        if(Text4 != null)
        {
            if(text4 != string.Empty)
            {
                Text4.gameObject.SetActive(true);
                Text4.text = text4;
            }
            else
                Text4.gameObject.SetActive(false);
        }
    }
}
