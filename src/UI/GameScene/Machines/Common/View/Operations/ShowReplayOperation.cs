/*
 * Shows replay feedback in one of two ways. By default it plays the replay sound and shakes every
 * reel. With isShowPopImage it plays a second sound and animates the GUI graphic so it pops in,
 * rises and shrinks away. Process yields one frame and does not wait for the tweens.
 */
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class ShowReplayOperation : MachineViewOperation
{
    private bool IsShowPopImage;
    
    public ShowReplayOperation(SimpleMachineView view, bool isShowPopImage = false)
        : base(view)
    {
        Skippable = false;
        IsShowPopImage = isShowPopImage;
    }

    protected override IEnumerator Process()
    {
        AudioClip replaySound = null;

        if (!IsShowPopImage)
        {
            replaySound = View.LoadAsset<AudioClip>(Config.Name + "Audio/ReplaySound");
        
            if (replaySound != null)
            {
                SlotsAudioManager.Instance.Play(replaySound, 1f, 0, replaySound.length);
            }

            for (int i = 0; i < View.Reels.Count; i++)
            {
                // Odd and even reels shake in opposite directions, so five reels get -1, 1, -1, 1,
                // -1.
                if (i % 2 == 1)
                {
                    View.Reels[i].ShakeReel(0.1f, 1f, 1);
                }
                else
                {
                    View.Reels[i].ShakeReel(0.1f, 1f, -1);                    
                }
            }
        }
        else
        {
            if (View.GUIGraphic != null && IsShowPopImage == true)
            {
                View.GUIGraphic.SetActive(true);
                var xOffset = 0.0f;
                // When either tournament experiment is on, the graphic is shifted 4 units along x.
                if (UserManager.Instance.GetExperiment("TournamentsV2") == 1 ||
                        UserManager.Instance.GetExperiment("RTTournaments") == 1)
                {
                    xOffset = 4.0f;
                }
                
                replaySound = View.LoadAsset<AudioClip>(Config.Name + "Audio/ReplaySound1");
                
                if (replaySound != null)
                {
                    SlotsAudioManager.Instance.Play(replaySound, 1f, 0, replaySound.length);
                }

                View.GUIGraphic.transform.localPosition = new Vector3(xOffset, 0, -25);
                // Starting at scale zero lets the first tween grow the graphic from nothing.
                View.GUIGraphic.transform.localScale = new Vector3(0f, 0f, 0f);
                // Three tweens are chained, each started from the previous one's OnComplete: scale
                // up to 2 by 2 in 0.2 s, rise 3 units in 1.5 s, then shrink to zero in 0.2 s,
                // about 1.9 s in all.
                HOTween.To(View.GUIGraphic.transform, 0.2f,
                           new TweenParms()
                           .Prop("localScale", new Vector3(2f, 2f, 1.0f))
                           .Ease(EaseType.Linear)
                           .OnComplete(new TweenDelegate.TweenCallback(() =>
                {
                    // The target y is read when this callback runs, after the scale tween, so the
                    // graphic rises 3 units from wherever it sits at that moment.
                    HOTween.To(View.GUIGraphic.transform, 1.5f,
                            new TweenParms()
                            .Prop("localPosition", new Vector3(View.GUIGraphic.transform.localPosition.x, View.GUIGraphic.transform.localPosition.y + 3.0f, View.GUIGraphic.transform.localPosition.z))
                            .Ease(EaseType.Linear)
                            .OnComplete(new TweenDelegate.TweenCallback(() =>
                    {
                        HOTween.To(View.GUIGraphic.transform, 0.2f,
                                    new TweenParms()
                                    .Prop("localScale", new Vector3(0f, 0f, 0f))
                                    .Ease(EaseType.Linear)
                                    .OnComplete(new TweenDelegate.TweenCallback(() =>
                        {
                            return;
                        })));

                    })));

                })));
            }
        }

        yield return null;
    }
}
