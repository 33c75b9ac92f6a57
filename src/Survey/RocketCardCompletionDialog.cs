/*
 * Shows a credit award that counts up from zero. Init stores the target amount, and Open must
 * follow it. Open tweens the Credits property towards that target while the dialog slides in.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class RocketCardCompletionDialog : DialogView
{
    public tk2dUIItem CloseButton;
    public tk2dTextMesh CreditsText;

    private Tweener CreditTween;
    private double TargetCredits;
    private double CreditsInternal;
    public double Credits
    {
        get { return CreditsInternal; }
        set
        {
            CreditsInternal = value;
            // Values of zero or less leave the text as it is, so the +0 written in Start stays
            // until the tween passes zero.
            if (CreditsInternal > 0)
            {
                CreditsText.text = string.Format("+{0:n0}", CreditsInternal);
            }
        }
    }

    void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += () => Close();
        }

        CreditsText.text = string.Format("+{0:n0}", 0);
    }

    public void Init(double amount)
    {
        TargetCredits = amount;
    }

    public override void Open()
    {
        base.Open();
        
        UpdateCredits(TargetCredits);

        // From starts the dialog at z 100 and animates it back to its current position, after a
        // 0.5 s delay.
        HOTween.From(transform, 0.3f, new TweenParms()
                    .Prop("localPosition", new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 100))
                    .Delay(0.5f));
    }

    private void UpdateCredits(double amount)
    {
        // Any running credit tween is killed first, so two tweens never write Credits at once.
        if (CreditTween != null)
        {
            CreditTween.Kill();
            CreditTween = null;
        }

        // HOTween sets Credits by property name, so the setter, and with it the text, updates on
        // every tween step over 2.3 s.
        CreditTween = HOTween.To(this, 2.3f, new TweenParms().Prop("Credits", new PlugDouble(TargetCredits)));
    }
}
