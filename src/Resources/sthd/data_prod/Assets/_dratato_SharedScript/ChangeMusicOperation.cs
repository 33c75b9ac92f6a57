/*
 * Crossfades the feature's root to a looping music clip over DurationSeconds. The base Process
 * completes at once, and the crossfade sits in OnSkippedOrCompleted, which Complete runs only
 * once. So the crossfade happens whether the operation runs or is skipped.
 */
using UnityEngine;

public class ChangeMusicOperation : MachineOperation
{
    #region Constructor
    public ChangeMusicOperation(SimpleMachineFeature feature, AudioClip music, float durationSeconds)  // Use this for initialization
    {
        Feature = feature;
        Skippable = true;
        Music = music;
        DurationSeconds = durationSeconds;
    }

    #endregion //Constructor

    #region Private Members
    private AudioClip Music { get; set; }
    private float DurationSeconds { get; set; }
    private SimpleMachineFeature Feature { get; set; }
    #endregion //Private Members

    #region MachineOperation Overrides
    protected override void OnSkippedOrCompleted()
    {
        Feature.Root.CrossfadeTo(SlotsAudioManager.Instance.Loop(Music), DurationSeconds);
    }
    #endregion
}
