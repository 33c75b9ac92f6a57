/*
 * Shows floating text that rises, fades and then destroys itself. Fire sets the text and position
 * and starts one of three tween styles. HOTween animates the Fade property by name, and its setter
 * writes the alpha into the text mesh.
 */
using UnityEngine;

public class FlyupText : MonoBehaviour
{
    public bool SmallMode;
    public bool HourlyMode;

    tk2dTextMesh txtMesh;
    float fade;

    void Awake()
    {
        // Fire and the Fade setter both rely on this child text mesh.
        txtMesh = gameObject.GetComponentInChildren<tk2dTextMesh>();
    }

    public void Fire(string text, Vector3 pos)
    {
        fade = 1;
        txtMesh.text = text;
        txtMesh.Commit();
        transform.position = pos;
        // SmallMode takes precedence when both flags are set.
        if (SmallMode)
        {
            Holoville.HOTween.HOTween.To(transform, 2f, new Holoville.HOTween.TweenParms()
                .Prop("position", new Vector3(0f, 5f, 0f), true)
            );
            // Shrinks the text to 0.3 immediately, while the 2 s rise and fade run; the object is
            // destroyed when the fade completes.
            txtMesh.scale = new Vector3(.3f, .3f, .3f);
            Holoville.HOTween.HOTween.To(this, 2f, new Holoville.HOTween.TweenParms().Prop("Fade", 0)
            .OnComplete(
                () =>
                {
                    Destroy(gameObject);
                }));
        }
        else if (HourlyMode)
        {
            // In hourly mode, destruction is tied to the 1.5 s rise. The 0.75 s scale tween is
            // followed by a 0.75 s fade, so the fade ends as the object is removed.
            Holoville.HOTween.HOTween.To(transform, 1.5f, new Holoville.HOTween.TweenParms()
                .Prop("position", new Vector3(0f, 20f, 0f), true)
                .OnComplete(() =>
                {
                    Destroy(gameObject);
                })
            );

            // Relative scale adds 0.5 to each axis.
            Holoville.HOTween.HOTween.To(transform, 0.75f, new Holoville.HOTween.TweenParms().Prop("localScale", new Vector3(0.5f, 0.5f, 0.5f), true).OnComplete(() =>
            {
                Holoville.HOTween.HOTween.To(this, 0.75f, new Holoville.HOTween.TweenParms().Prop("Fade", 0));
            }));
        }
        else
        {
            Holoville.HOTween.HOTween.To(transform, 2f, new Holoville.HOTween.TweenParms()
                .Prop("position", new Vector3(0f, 50f, 0f), true)
            );
            // In default mode the text rises 50 units and fades over the same 2 s, and it is
            // destroyed when the fade completes.
            Holoville.HOTween.HOTween.To(this, 2f, new Holoville.HOTween.TweenParms().Prop("Fade", 0)
                .OnComplete(
                    () =>
                    {
                        Destroy(gameObject);
                    }));
        }
    }

    public float Fade
    {
        get
        {
            return fade;
        }

        set
        {
            fade = value;
            if (txtMesh != null)
            {
                // Keeps the current RGB and replaces only alpha; Commit rebuilds the mesh so the
                // change shows.
                txtMesh.color = new Color(txtMesh.color.r, txtMesh.color.g, txtMesh.color.b, fade);
                txtMesh.Commit();
            }
        }
    }
}
