/*
 * Grows a multiplier badge from zero to its authored scale over half a second and shows the
 * multiplier as text, such as "2X" for 2.
 */
using UnityEngine;
using Holoville.HOTween;

public class ExpBadge : MonoBehaviour
{
    public tk2dTextMesh Multiplier;

    void Start()
    {
        Vector3 scale = transform.localScale;
        transform.localScale = Vector3.zero;
        Holoville.HOTween.HOTween.To(this.transform, 0.5f, new Holoville.HOTween.TweenParms().Prop("localScale", scale));
    }

    public void Init(double multiplier)
    {
        Multiplier.text = string.Format("{0}X", multiplier);
    }
}
