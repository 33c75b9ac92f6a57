/*
 * Moves one spawned sprite through one of two tweened motions and then destroys it. UseGravity
 * sends it downward while spinning and calls Die after DeathTimer. UseTarget randomly scales it,
 * moves it to a jittered point and then onto a target, optionally fades it, and calls Die when the
 * sequence ends. Die raises OnDie before destroying the object, and OnDestroy clears that callback
 * and kills the stored sequences.
 */
using System;
using UnityEngine;

public class Doober : MonoBehaviour
{
    public GameObject DeathObject;
    /// <summary>
    /// Seconds from UseGravity until Die is invoked.
    /// </summary>
    public float DeathTimer = 1.0f;
    public Vector3 StartingScale;

    private tk2dSprite Sprite;
    private float spriteAlphaValue = 0f;
    private Holoville.HOTween.Sequence alphaSeq;
    private Holoville.HOTween.Sequence seq;

    public float SpriteAlpha
    {
        get
        {
            return spriteAlphaValue;
        }
        set
        {
            spriteAlphaValue = value;
            // Maps the 0–255 value to Unity's 0–1 alpha on a white tint, so 127.5 gives 0.5.
            // Sprite must be assigned first, and UseTarget does that before setting this.
            Sprite.color = new Color(1f, 1f, 1f, spriteAlphaValue / 255f);
        }
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public Action OnDie;

    public void UseGravity()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = true;
            GetComponent<Rigidbody>().useGravity = false;
        }
        // Relative move (third argument true) of 3000 units down over 30 seconds, at linear speed.
        Holoville.HOTween.HOTween.To(transform, 30, new Holoville.HOTween.TweenParms().Prop("position", new Vector3(0f, -3000f, 0f), true).Ease(Holoville.HOTween.EaseType.Linear));
        // Loops(-1) repeats the relative spin indefinitely. The z amount is a random integer from
        // -360 to 359, tripled.
        Holoville.HOTween.HOTween.To(transform, 30, new Holoville.HOTween.TweenParms().Prop("rotation", new Vector3(0, 0, UnityEngine.Random.Range(-360, 360)) * 3, true).Ease(Holoville.HOTween.EaseType.Linear).Loops(-1));

        Invoke("Die", DeathTimer);
    }

    public void UseTarget(GameObject target, Rect randRange, float scalingMultiplier = 1, bool fade = false)
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().useGravity = false;
            GetComponent<Rigidbody>().isKinematic = true;
        }
        Vector3 startPos = transform.position;
        startPos.x += UnityEngine.Random.Range(randRange.xMin, randRange.xMax);
        startPos.y += UnityEngine.Random.Range(randRange.yMin, randRange.yMax);

        float scaleFactor = 1f;
        // Integer Range returns 0 to 9. That gives a 5/10 chance of normal size, 4/10 of 1 + 0.5 ×
        // multiplier, and 1/10 of 1 + multiplier; with multiplier 1 these are 1, 1.5 and 2.
        float rand = UnityEngine.Random.Range(0, 10);
        if (rand < 5)
        {
            scaleFactor = 1f;
        }
        else if (rand < 9)
        {
            scaleFactor = 1f + (.5f * scalingMultiplier);
        }
        else if (rand < 10)
        {
            scaleFactor = 1f + (1f * scalingMultiplier);
        }


        // Scales from StartingScale rather than the current scale, so repeated calls do not
        // compound.
        transform.localScale = new Vector3(
            StartingScale.x * scaleFactor,
            StartingScale.y * scaleFactor,
            StartingScale.z * scaleFactor);

        if (fade)
        {
            Sprite = GetComponent<tk2dSprite>();
            alphaSeq = new Holoville.HOTween.Sequence();
            SpriteAlpha = 255f;
            // Stays opaque for 0.85 s, then fades over 0.15 s, ending at 1 s, the same time as the
            // two 0.5 s moves below.
            alphaSeq.AppendInterval(0.85f);
            alphaSeq.Append(Holoville.HOTween.HOTween.To(this, 0.15f, new Holoville.HOTween.TweenParms().Prop("SpriteAlpha", 0f).Ease(Holoville.HOTween.EaseType.EaseInQuad)));
            alphaSeq.Play();
        }

        seq = new Holoville.HOTween.Sequence();
        // Eases out to the jittered point, then eases in to the target's position as read at the
        // time of this call.
        seq.Append(Holoville.HOTween.HOTween.To(transform, .5f, new Holoville.HOTween.TweenParms().Prop("position", startPos).Ease(Holoville.HOTween.EaseType.EaseOutQuad)));
        seq.Append(Holoville.HOTween.HOTween.To(transform, .5f, new Holoville.HOTween.TweenParms().Prop("position", target.transform.position).Ease(Holoville.HOTween.EaseType.EaseInQuad)));
        seq.AppendCallback(() =>
        {
            Die();
        });

        seq.Play();
    }

    private void OnDestroy()
    {
        // Clearing OnDie and killing the sequences stops a pending callback from calling Die on an
        // object that is already gone.
        OnDie = null;

        if (seq != null)
        {
            seq.Kill();
        }

        if (alphaSeq != null)
        {
            alphaSeq.Kill();
        }
    }

    public void Die()
    {
        // OnDie runs before destruction, so listeners still see the live object.
        if (OnDie != null)
        {
            OnDie();
        }

        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
