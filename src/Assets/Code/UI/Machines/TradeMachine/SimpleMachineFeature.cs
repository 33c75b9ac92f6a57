using UnityEngine;
using Engine;
using System.Collections.Generic;
using System;

/// <summary>  
/// Generic functions that can be overridden or extended by inherriting
/// bonus round scripts.
/// </summary>
public class SimpleMachineFeature : MonoBehaviour
{
    public AudioClip Music;
    public bool IsProgressive;
    public float FadeAmount = 0.3f;

    public Action OnIdle { get; set; }
    public ISlotMachine Machine { get; protected set; }
    public List<AudioSource> TrackedSounds { get; protected set; }
    public SimpleMachineRoot Root { get; protected set; }
    public UXConfig UXData { get; set; }

    protected MachineOperationQueue OperationQueue = new MachineOperationQueue();
    protected float SpinAcceleration { get; set; }

    public bool ShouldExit { get; set; }

    public virtual void Init(ISlotMachine machine, SimpleMachineRoot root)
    {
        if(Machine != null)
        {
            return;
        }

        TrackedSounds = new List<AudioSource>();
        Machine = machine;
        Root = root;

        UXData = PlatformConstants.GetConfig<UXConfig>();
        SpinAcceleration = 0.15f;

        OperationQueue.OnQueueEmpty += OnQueueEmpty;

        if(UXData != null && UXData.SpinAcceleration > 0)
        {
            SpinAcceleration = UXData.SpinAcceleration;
        }
    }

    /// <summary>
    /// Whether the bonus is ready to spin,
    /// i.e. all symbols are delt with).
    /// </summary>
    public virtual bool CanSpin()
    {
        return OperationQueue.IsEmpty();
    }

    /// <summary>
    /// Skips through an operation in the queue and ones in the queue
    /// until one cannot be skipped.
    /// </summary>
    public virtual void TrySkip()
    {
        OperationQueue.Skip();
    }

    /// <summary>
    /// Triggers a sequence of events to perform the next spin result.
    /// </summary>
    public virtual void DoSpin(FeatureActionResult spin)
    {
    }

    public virtual void AnimateIn()
    {
    }

    /// <summary>
    /// Flushes all background operations from the operation queue.
    /// </summary>
    public virtual void FlushBackgroundQueue()
    {
        OperationQueue.ClearBackgroundQueue();
    }

    #region Feature Helpers

    /// <summary>
    /// Loads an asset from its prefab/resource path (i.e. "PicBonus/MagazineItem").
    /// </summary>
    public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        T asset = null;

        // Try to load a bundle asset first
        if(SlotLoader.LatestLoader != null)
        {
            string name = assetName;
            int index = assetName.LastIndexOf("/");
            if(index >= 0)
            {
                name = name.Substring(index + 1);
            }
            asset = SlotLoader.LatestLoader.Bundle.LoadAsset(name) as T;
        }

        // If the bundle doesn't contain an asset, check inside the project
        if(asset == null)
        {
            asset = Resources.Load<T>(assetName);
        }

        return asset;
    }

    /// <summary>
    /// Base bonus entrance logging.
    /// </summary>
    protected void TrackEnterBonus(ISlotMachine newMachine)
    {
        StatsManager.Instance.LogEvent("EnterBonus", new Dictionary<string, object>
        {
            { "Type", newMachine.GetMachineIdentifier() },
            { "Machine", Root.GetMachineName() }
        });
    }

    /// <summary>
    /// Base bonus exiting logging.
    /// </summary>
    protected void FinalizeExitBonus(double creditsWon, bool countsForMission = true)
    {
        if(countsForMission)
        {
            MissionManager.Instance.OnBonusResult(creditsWon, Root.MachineName);
            OperationQueue.Push(new MissionOnCompletionOperation(this, Root.Logic, UserManager.Instance.User));

            OperationQueue.Push(new LambdaOperation(CheckShouldExit));
        }

        StatsManager.Instance.LogEvent("ExitBonus", new Dictionary<string, object>
        {
            { "Type", Machine.GetMachineIdentifier() },
            { "Machine", Root.GetMachineName() },
            { "CreditsWon", creditsWon },
            { "BetSize", UserManager.Instance.User.BetAmount }
        });
    }

    protected virtual void OnQueueEmpty()
    {
        CheckShouldExit();
    }

    protected void CheckShouldExit()
    {
        if(ShouldExit)
        {
            Root.UI_OnGotoLobby(this, new EventArgs());
        }
    }
    #endregion

    #region Machine Helpers
    public void PlayMachineAudio(string machineName, string name, string num = "", bool isMixer = false)
    {
        AudioClip clip = LoadAsset<AudioClip>(machineName + "Audio/" + name + num);

        if(clip != null)
        {
            if(isMixer && Root.AudioSource != null && !UserManager.Instance.User.MuteSound)
            {
                Root.AudioSource.clip = clip;
                Root.AudioSource.Play();
            }
            else
            {
                SlotsAudioManager.Instance.Play(clip, 1f, 0f, clip.length);
            }
        }
    }

    public void UpdateBetButtonStates(bool enabled)
    {
        Root.UI.CurrentSlotMachineUI.SetBetButtonStates(enabled);

        if(Root.Logic.IsInFreeSpin() == false)
        {

            List<Engine.Bet> bets = Root.Logic.PrimaryMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10);
            int index = 0;
            for(int i = 0; i < bets.Count; ++i)
            {
                if(UserManager.Instance.User.BetAmount == bets[i].BetAmount)
                {
                    index = i;
                    break;
                }
            }

            Root.UI.CurrentSlotMachineUI.UpdateBetButton(index != (bets.Count-1), index != 0);
        }
    }
    #endregion
}
