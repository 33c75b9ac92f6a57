/*
 * Drives one slot-machine card in the lobby. Populate fills the card's images, tags, lock icons,
 * min bet and jackpot widgets from a bundle description and a lobby item, and it sets the Bundle
 * and State that the lock checks read. Input from the tk2dUIItem on the same GameObject handles
 * the press effect and the click. A click on an open card raises OnClick with the bundle. A click
 * on a locked card either opens the VIP lobby or flips the card to show its back for a few
 * seconds. FixedUpdate refreshes the jackpot figures and lock icons on every physics step.
 * PlayUnlockAnimation sets m_unlocking, which stops both the flip-back and the lock refresh while
 * the unlock sequence runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using Engine;
using UnityEngine;

/// <summary>
/// A MonoBehaviour derived from DownloadableLobbyCard. Most public fields are optional scene links,
/// and the code null-checks each one before use.
/// </summary>
public class LobbyCard : DownloadableLobbyCard
{
    /// <summary>
    /// Featured and FeaturedPointer cards are never locked. VIP and NewVIP cards also need the VIP
    /// point requirement. New and NewVIP cards show the pulsing New tag.
    /// </summary>
    public enum CardState
    {
        Standard,
        New,
        Featured,           // If this is changed, also change in implementations overriding OnClickInternal
        FeaturedPointer,
        VIP,
        NewVIP,
    }

    /// <summary>
    /// After a locked-card flip, the card waits this long before the tween that turns it back
    /// starts.
    /// </summary>
    public const float StayFlippedSeconds = 4.0f;
    /// <summary>
    /// Populate sets this from State: true for Featured and FeaturedPointer.
    /// </summary>
    public bool IsFeaturedMachine;
    public tk2dUIItem Button;
    public tk2dSprite Image;
    public tk2dBaseSprite TintableBorder;
    public GameObject LockIcon;
    public tk2dTextMesh LevelText;
    public tk2dTextMesh LevelTextVIP;
    public GameObject RemoteDownloadIcon;
    public tk2dTextMesh MiniJackpotText;
    public tk2dTextMesh MajorJackpotText;
    public tk2dTextMesh GrandJackpotText;
    public GameObject DisableForProgressives;
    public GameObject EnableForProgressives;
    public GameObject MinBet;
    public GameObject JackpotDisplayGUI;
    public GameObject HighRollerTag;
    public GameObject NewTag;
    public GameObject ProgressiveTag;
    public GameObject FeaturedTag;
    public GameObject PayToUnlock;
    public GameObject LevelUnlock;
    public GameObject VIPLockFront;
    public GameObject VIPLockBack;
    public tk2dSprite VIPSpriteFront;
    public tk2dTextMesh VIPTierFront;
    public tk2dSprite VIPSpriteBack;
    public tk2dTextMesh VIPTierBack;
    public tk2dTextMesh DescriptionText;
    public tk2dTextMesh AlternativeLevelUnlockText;
    public tk2dTextMesh AlternativePriceUnlockText;
    public tk2dTextMesh PurchaseLevelUnlockText;
    public tk2dTextMesh DynamicMinBet;
    public GameObject DeluxeNewVFX;
    public GameObject DeluxeDefaultVFX;

    /// <summary>
    /// When false, clicking a locked card that is not VIP-gated does nothing.
    /// </summary>
    public bool FlipIfLocked;
    public AudioClip LockedSound;
    public Engine.BundleDescription Bundle { get; protected set; }
    /// <summary>
    /// FireClickEvent calls this with Bundle. While it is null, clicks are ignored.
    /// </summary>
    public Action<Engine.BundleDescription> OnClick { get; set; }
    public CardState State { get; private set; }
    /// <summary>
    /// Chosen by Populate from the configured tier list. Its PointRequirement drives the VIP lock
    /// checks.
    /// </summary>
    public VIPTier VIPTier { get; private set; }

    protected bool IsProgressive { get; set; }
    protected bool IsHighRoller { get; set; }
    /// <summary>
    /// Set to true as a flip starts, so repeated flips return early. It is cleared when the return
    /// tween finishes or when the unlock animation turns the card back.
    /// </summary>
    public bool IsFlipped { get; protected set; }

    public GameObject SelectVFXPrefab;
    public GameObject ShineVFX;

    /// <summary>
    /// Holds at most one press effect at a time. The effect is replaced on each press and destroyed
    /// one second after release, or when the card is disabled.
    /// </summary>
    protected GameObject SelectVFXInstance { get; set; }
    /// <summary>
    /// Set by Populate. When true, CanShowLock returns false whatever the level or VIP points.
    /// </summary>
    protected bool ForceUnlocked { get; set; }
    /// <summary>
    /// Called by UnlockAnimation with this card's transform when a scroll is requested.
    /// </summary>
    public Action<Transform> CenterOn { get; set; }

    protected int vipTier;

    /// <summary>
    /// Prefab created during the unlock sequence. Its own world position is reused as the local
    /// offset under the card.
    /// </summary>
    public GameObject VFX;

    /// <summary>
    /// The same name that CanShowLock checks as a literal to exempt the card from locking.
    /// </summary>
    public static string ComingSoonCard = "ComingSoon";

    /// <summary>
    /// Input is wired only if a tk2dUIItem sits on this GameObject; without one the card never
    /// reacts to touches. Shine starts hidden.
    /// </summary>
    private void Start()
    {
        if (ShineVFX != null)
        {
            ShineVFX.SetActive(false);
        }

        var item = GetComponent<tk2dUIItem>();
        if (item != null)
        {
            item.OnDown += new Action(OnDown);
            item.OnUp += OnUp;
            item.OnClick += OnClickInternal;
        }
    }

    /// <summary>
    /// StartCoroutine needs an active object. When the card is inactive, the effect stays until
    /// OnDisable destroys it.
    /// </summary>
    protected void OnUp()
    {
        if (SelectVFXInstance != null && gameObject != null && gameObject.activeSelf)
        {
            StartCoroutine(DelayedDestroy());
        }
    }

    /// <summary>
    /// The field is read again after the wait. If another press created a new effect in that
    /// second, the new effect is the one destroyed.
    /// </summary>
    protected IEnumerator DelayedDestroy()
    {
        yield return new WaitForSeconds(1.0f);
        if (SelectVFXInstance == null)
        {
            yield break;
        }
        Destroy(SelectVFXInstance);
    }

    /// <summary>
    /// The old effect is destroyed before a new one is created, so only one exists. The new effect
    /// is parented to the card at its local origin.
    /// </summary>
    protected void OnDown()
    {
        if (SelectVFXPrefab == null) { return; }

        if (SelectVFXInstance != null)
        {
            Destroy(SelectVFXInstance);
        }
        SelectVFXInstance = (GameObject)Instantiate(SelectVFXPrefab);
        SelectVFXInstance.transform.parent = transform;
        SelectVFXInstance.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Logs the click first and then routes it. The status is "open" when no lock applies. A locked
    /// remote bundle that is not cached reports "remote", and any other locked card reports
    /// "locked". Bundle must already be set by Populate.
    /// </summary>
    protected virtual void OnClickInternal()
    {
        StatsManager.Instance.AppendGeneralHeartbeatStatsData("PlayerView", Bundle.Name);
        StatsManager.Instance.LogEvent("machineClick", new Dictionary<string, object>()
        {
            { "machine", Bundle.Name },
            { "status", CanShowLock() ? Bundle.LoadType.ToLower() == "remote" && !IsMachineCached() ? "remote" : "locked" : "open" }
        });

        // If this card is locked
        if (CanShowLock())
        {
            // If it's VIP only, and they haven't reached the VIP requirement, call the VIP button click, otherwise continue.
            if ((State == CardState.VIP || State == CardState.NewVIP) && CanShowVIPLock())
            {
                // The click is consumed even when no VIP lobby is found; the method returns either
                // way.
                var lobby = FindObjectOfType<LobbyOrthoLogic>();
                if (lobby != null)
                {
                    var vipLobby = lobby.GetComponent<VIPLobbyLogic>();
                    if (vipLobby != null)
                    {
                        vipLobby.VIPCardButtonClick();
                    }
                }
                return;
            }

            // A locked card that is already flipped, or that is not set to flip, ignores the
            // click.
            if (!FlipIfLocked || IsFlipped)
            {
                return;
            }
            Flip();
        }
        else
        {
            // Only open cards reach the OnClick handler from a touch.
            FireClickEvent();
        }
    }

    //---------
    // Flip

    public void Flip()
    {
        if (IsFlipped) { return; }

        if( LockedSound != null )
        {
            SlotsAudioManager.Instance.Play(LockedSound);
        }

        // Flip!!!
        IsFlipped = true;
        var card = gameObject.transform;
        var flip = new TweenParms()
            .Prop("rotation", new Vector3(0, 180, 0), true)
            .OnComplete(t =>
                {
                    // If an unlock began during the first half-turn, no return tween is queued,
                    // because UnlockAnimation turns the card back itself.
                    if (IsFlipped && !m_unlocking)
                    {
                        var wait = new TweenParms()
                            .Delay(StayFlippedSeconds)
                            .Prop("rotation", new Vector3(0, -180, 0), true)
                            .OnComplete(t2 =>
                            {
                                IsFlipped = false;
                            });

                        HOTween.To(card, 0.2f, wait);
                    }
                });
        HOTween.To(card, 0.20f, flip);
    }

    /// <summary>
    /// Skips every lock and flip check and raises OnClick straight away.
    /// </summary>
    public void OnClickExternal()
    {
        FireClickEvent();
    }

    private void FireClickEvent()
    {
        if (OnClick != null)
        {
            OnClick(Bundle);
        }
    }

    /// <summary>
    /// The order matters. State and the New tag are handled before the null-bundle exit. Bundle and
    /// VIPTier are set before TryShowLock, because CanShowLock reads both.
    /// </summary>
    public virtual void Populate(Engine.BundleDescription bundle, Engine.LobbyItem lobbyItem, bool forceUnlock = false, CardState cardState = CardState.Standard)
    {
        ForceUnlocked = forceUnlock;
        State = cardState;
        IsFeaturedMachine = (State == CardState.Featured || State == CardState.FeaturedPointer);
        if (State == CardState.New || State == CardState.NewVIP)
        {
            if (NewTag != null)
            {
                NewTag.SetActive(true);
                StartCoroutine(NewTagAnimation(NewTag));
            }
        }
        // A missing bundle hides the card. Fields set by an earlier Populate call keep their
        // values.
        if (bundle == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Get the vip tier
        var tiers = PlatformConstants.GetConfig<VIPConfig>().Tiers;
        // The tier is taken by index. For example, with 4 tiers, a lobby VIPTier of 2 picks
        // tiers[2], while 0, a negative value or 4 falls back to tiers[0]. The tier list must not
        // be empty.
        VIPTier = ((lobbyItem.VIPTier > 0) && (tiers.Length > lobbyItem.VIPTier))
                      ? tiers[lobbyItem.VIPTier]
                      : tiers[0];

        Bundle = bundle;
        IsProgressive = GameLogic.IsMachineProgressive(bundle.Name);
        // Progressive widgets appear only when the economy status is not Off and the card is not
        // DeluxeSmall. In every other case all three are hidden.
        if (UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off && !IsDeluxeSmall(lobbyItem.Size))
        {
            if (EnableForProgressives != null)
            {
                EnableForProgressives.SetActive(IsProgressive);
            }

            if (DisableForProgressives != null)
            {
                DisableForProgressives.SetActive(!IsProgressive);
            }

            // A progressive machine with no jackpot display linked throws here, which stops
            // Populate before the lock and tag setup.
            if (JackpotDisplayGUI == null && IsProgressive)
            {
                throw new Exception("New Economy is being used but JackpotDisplayGUI is not linked in the lobby card prefab for machine: " + MachineName);
            }

            if (JackpotDisplayGUI != null)
            {
                JackpotDisplayGUI.SetActive(IsProgressive);
            }
        }
        else
        {
            if (EnableForProgressives != null)
            {
                EnableForProgressives.SetActive(false);
            }

            if (DisableForProgressives != null)
            {
                DisableForProgressives.SetActive(false);
            }

            if (JackpotDisplayGUI != null)
            {
                JackpotDisplayGUI.SetActive(false);
            }
        }

        if (lobbyItem.Size == Engine.CardSize.Tall && IsFeaturedMachine && FeaturedTag != null)
        {
            FeaturedTag.SetActive(true);
        }


        // Cards listed in the remote deluxe map leave Image untouched. Otherwise a downloaded
        // texture takes priority over an atlas sprite, and a null texture leaves the current
        // sprite as it is.
        if (Image != null && !Util.RemoteDeluxeLobbyCardMap.ContainsKey(bundle.Name))
        {
            Image.gameObject.SetActive(true);
            if (Util.RemoteLobbyCardMap.ContainsKey(bundle.Name))
            {
                var tex = Util.RemoteLobbyCardMap[bundle.Name];
                if (tex != null)
                {
                    Tk2dUtil.SwitchToTexture(Image, tex);
                }
            }
            else
            {
                // Populate this
                var imgText = bundle.Name;
                // The "Progressive" variant is used only if the atlas has that sprite (-1 means
                // not found). For example, "Name" becomes "NameProgressive".
                if (IsProgressive && Image.Collection.GetSpriteIdByName(imgText + "Progressive") != -1)
                {
                    imgText = imgText + "Progressive";
                }

                // FeaturedPointer cards always show the same sprite, whatever the bundle name.
                switch( cardState )
                {
                    case CardState.FeaturedPointer:
                    {
                        Image.SetSprite("lobby_hot");
                        break;
                    }
                    default:
                    {
                        Image.SetSprite(imgText);
                        break;
                    }
                }
            }

            // Some slot images have transparent padding in their images. Compensate for it.
            if (Mathf.Approximately(Image.CurrentSprite.GetUntrimmedBounds().size.y, 19.8125f))
            {
                Image.transform.localPosition += new Vector3(0, -3.8125f, 0);
            }
        }

        if (LevelText != null)
        {
            LevelText.text = Bundle.Level.ToString();
        }
        if (AlternativeLevelUnlockText != null)
        {
            AlternativeLevelUnlockText.text = Bundle.Level.ToString();
        }

        // Runs only after Bundle, ForceUnlocked and State are set, since CanShowLock depends on
        // all three.
        TryShowLock();

        if (UserManager.Instance.GetDDEconStatus() != DDEconStatus.Off)
        {
            if (MinBet != null)
            {
                MinBet.SetActive(true);
            }
        }
        else
        {
            if (MinBet != null)
            {
                MinBet.SetActive(false);
            }
        }

        // The download icon shows only for an open remote bundle whose version is not cached.
        // LoadType is compared in lower case.
        if (RemoteDownloadIcon != null)
        {
            if (cardState == CardState.FeaturedPointer)
            {
                RemoteDownloadIcon.SetActive(false);
            }
            else
            {
                RemoteDownloadIcon.SetActive(!CanShowLock() && bundle.LoadType.ToLower() == "remote" && !IsMachineCached());
            }
        }

        // Tint the border
        if (TintableBorder != null)
        {
            // Looks up the first colour entry whose machine name matches. With no match, the
            // border keeps its current colour.
            var colors = UserManager.Instance.User.LastBundleConfig.LobbyCardColors;
            if (colors != null)
            {
                var cardColor = colors.FirstOrDefault(c => c.MachineName == bundle.Name);
                if (cardColor != null)
                {
                    TintableBorder.color = new Color(cardColor.RedPercent, cardColor.GreenPercent, cardColor.BluePercent, cardColor.AlphaPercent);
                }
            }
        }

        // Swap the img and vip tier if needed
        if (State == CardState.VIP || State == CardState.NewVIP)
        {
            // VIP cards show the VIP lock on the back instead of the level unlock. The
            // pay-to-unlock panel is hidden in both branches.
            if (VIPLockBack != null)
            {
                VIPLockBack.SetActive(true);
            }
            if (LevelUnlock != null)
            {
                LevelUnlock.SetActive(false);
            }
            if (PayToUnlock != null)
            {
                PayToUnlock.SetActive(false);
            }

            // Get the tier name from the config
            var tier = VIPTier.Name;

            // The tier name serves both as the sprite name and, in upper case, as the tier label.
            if (VIPSpriteBack != null)
            {
                VIPSpriteBack.GetComponent<tk2dSprite>().SetSprite(tier);
            }

            if (VIPTierBack != null)
            {
                VIPTierBack.text = tier.ToUpper();
            }
            if (VIPSpriteFront != null)
            {
                VIPSpriteFront.GetComponent<tk2dSprite>().SetSprite(tier);
            }

            if (VIPTierFront != null)
            {
                VIPTierFront.text = tier.ToUpper();
            }

        }
        else
        {
            if (VIPLockBack != null)
            {
                VIPLockBack.SetActive(false);
            }
            if (LevelUnlock != null)
            {
                LevelUnlock.SetActive(true);
            }
            if (PayToUnlock != null)
            {
                PayToUnlock.SetActive(false);
            }
        }

        MachineName = Bundle.Name;
        IsHighRoller = GameLogic.IsHighRoller(bundle.Name);

        // These tags are switched on here but never switched off, so a card reused for another
        // bundle keeps them.
        if (ProgressiveTag != null && IsProgressive)
        {
            ProgressiveTag.SetActive(true);
        }
        if (HighRollerTag != null && IsHighRoller)
        {
            HighRollerTag.SetActive(true);
        }
        if (DescriptionText != null)
        {
            // Hidden when the description is empty, or when the card is progressive and not
            // DeluxeSmall.
            if (string.IsNullOrEmpty(bundle.Description) || (IsProgressive && !IsDeluxeSmall(lobbyItem.Size)))
            {
                DescriptionText.gameObject.SetActive(false);
            }
            else
            {
                DescriptionText.gameObject.SetActive(true);
                DescriptionText.text = bundle.Description;
            }

        }

        // Cleared only when all three texts are linked. FixedUpdate fills them for progressive
        // machines.
        if (GrandJackpotText != null && MajorJackpotText != null && MiniJackpotText != null)
        {
            GrandJackpotText.text = string.Empty;
            MajorJackpotText.text = string.Empty;
            MiniJackpotText.text = string.Empty;
        }

        // Handle the Dynamic min bet
        if (DynamicMinBet != null)
        {
            // Shows the machine's first bet with group separators, such as 2500 as "2,500". An
            // entry with an empty Bets list makes First throw.
            var machineBet = Engine.GameConfig.Instance.MachineBets.Find(mb => mb.Name == bundle.Name);

            if (machineBet != null)
            {
                DynamicMinBet.gameObject.SetActive(true);
                DynamicMinBet.text = string.Format("{0:n0}", machineBet.Bets.First().BetAmount);
            }
            else
            {
                DynamicMinBet.gameObject.SetActive(false);
            }
        }

        // Handle the New! highlight VFX
        if (DeluxeNewVFX != null && DeluxeDefaultVFX != null)
        {
            // Exactly one of the two effects is active, chosen by lobbyItem.IsNew rather than by
            // State.
            DeluxeNewVFX.SetActive(lobbyItem.IsNew);
            DeluxeDefaultVFX.SetActive(!lobbyItem.IsNew);
        }
    }

    /// <summary>
    /// Pulses the tag. It scales to 1.6 over 0.25 seconds, then after 0.2 seconds (so the first
    /// tween is still running) scales back to 1, then rests 4 seconds. The loop runs until the tag
    /// is destroyed or the coroutine stops.
    /// </summary>
    IEnumerator NewTagAnimation(GameObject newTag)
    {
        while (true)
        {
            if (newTag == null)
            {
                yield break;
            }
            HOTween.To(newTag.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.6f, 1.6f, 1.6f)).Ease(EaseType.EaseInQuad));
            yield return new WaitForSeconds(0.2f);

            if (newTag == null)
            {
                yield break;
            }
            HOTween.To(newTag.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1.0f)).Ease(EaseType.EaseOutQuad));
            yield return new WaitForSeconds(4f);
        }
    }

    /// <summary>
    /// A VIP card short of VIP points shows the VIP lock, as far as CanShowLock allows, and hides
    /// the plain lock. Any other card shows the plain lock from CanShowLock and hides the VIP lock.
    /// </summary>
    private void TryShowLock()
    {
        // We must evaluate the level to potentially unlock
        if ((State == CardState.VIP || State == CardState.NewVIP) && CanShowVIPLock())
        {
            if (VIPLockFront != null)
            {
                VIPLockFront.SetActive(CanShowLock());
            }
            if (LockIcon != null)
            {
                LockIcon.SetActive(false);
            }
        }
        else
        {
            if (LockIcon != null)
            {
                LockIcon.SetActive(CanShowLock());
            }
            if (VIPLockFront != null)
            {
                VIPLockFront.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so an inactive card skips the shine.
    /// </summary>
    public void Shine()
    {
        if (ShineVFX == null)
        {
            return;
        }

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(BeginShine());
        }
    }

    /// <summary>
    /// Keeps the shine visible for 3 seconds.
    /// </summary>
    protected IEnumerator BeginShine()
    {
        ShineVFX.SetActive(true);
        yield return new WaitForSeconds(3f);
        ShineVFX.SetActive(false);
    }

    /// <summary>
    /// Disabling stops this card's coroutines. The shine is hidden, the tag scale is reset from any
    /// mid-pulse value, and the press effect is removed here because DelayedDestroy can no longer
    /// do it.
    /// </summary>
    private void OnDisable()
    {
        if (ShineVFX != null)
        {
            ShineVFX.SetActive(false);
        }
        if (NewTag != null)
        {
            NewTag.transform.localScale = Vector3.one;
        }
        if (SelectVFXInstance != null)
        {
            Destroy(SelectVFXInstance);
        }
    }

    /// <summary>
    /// Restarts the pulse that OnDisable stopped, but only when the tag is visible in the
    /// hierarchy.
    /// </summary>
    private void OnEnable()
    {
        if (NewTag != null)
        {
            if (NewTag.activeInHierarchy)
            {
                StartCoroutine(NewTagAnimation(NewTag));
            }
        }
    }

    //------
    // Update
    private void FixedUpdate()
    {
        if (IsProgressive && Bundle != null)
        {
            var user = UserManager.Instance.User;

            if (MiniJackpotText != null)
            {
                // Mini and major values are cast to float and shown with no decimals, such as
                // 1234567 as "1,234,567". A value of zero clears the text.
                var mini = (float)(user.GetJackpot(Bundle.Name, "MiniJackpot", 0.0));
                if (!Mathf.Approximately(mini, 0.0f))
                {
                    MiniJackpotText.text = string.Format("{0:n0}", mini);
                }
                else
                {
                    MiniJackpotText.text = string.Empty;
                }
            }

            if (MajorJackpotText != null)
            {
                var major = (float)(user.GetJackpot(Bundle.Name, "MajorJackpot", 0.0));
                if (!Mathf.Approximately(major, 0.0f))
                {
                    MajorJackpotText.text = string.Format("{0:n0}", major);
                }
                else
                {
                    MajorJackpotText.text = string.Empty;
                }
            }

            if (GrandJackpotText != null)
            {
                var grand = user.GetJackpot(Bundle.Name, "GrandJackpot", 0.0);
                // With the economy Off, the grand jackpot is shown with two decimals and scaled
                // down as it grows. For example, 12,345,678 is above 9,999,999 but not above
                // 99,999,999, so the scale is 1.45. Values of 0.01 or below show nothing.
                if (UserManager.Instance.GetDDEconStatus() == DDEconStatus.Off)
                {
                    if (grand > 99999999)
                    {
                        GrandJackpotText.scale = new Vector3(1.32f, 1.32f, 1.32f);
                    }
                    else if (grand > 9999999)
                    {
                        GrandJackpotText.scale = new Vector3(1.45f, 1.45f, 1.45f);
                    }
                    else if (grand > 999999)
                    {
                        GrandJackpotText.scale = new Vector3(1.6f, 1.6f, 1.6f);
                    }
                    else
                    {
                        GrandJackpotText.scale = new Vector3(1.8f, 1.8f, 1.8f);
                    }

                    GrandJackpotText.text = grand > .01 ? string.Format("{0:n2}", grand) : string.Empty;
                }
                else
                {
                    GrandJackpotText.text = grand > .01 ? string.Format("{0:n0}", grand) : string.Empty;
                }
            }
        }

        // Show lock if we need
        if (!m_unlocking)
        {
            // Lets the lock disappear once the level or VIP points meet the requirement. It is
            // skipped during the unlock sequence, which sets the lock icons itself.
            TryShowLock();
        }
    }

    /// <summary>
    /// True from PlayUnlockAnimation until UnlockAnimation finishes or exits early. It blocks the
    /// flip-back tween and the FixedUpdate lock refresh.
    /// </summary>
    bool m_unlocking;
    /// <summary>
    /// The last unlock effect created. Nothing here destroys it.
    /// </summary>
    GameObject effect;
    /// <summary>
    /// m_unlocking is set before pending tweens are completed. Completing a half-finished flip runs
    /// its OnComplete, which then sees the flag and does not queue the return tween.
    /// </summary>
    public void PlayUnlockAnimation(bool scroll)
    {
        m_unlocking = true;

        if (IsFlipped)
        {
            // Complete
            var comp = HOTween.GetTweenersByTarget(gameObject.transform, true);
            foreach (var c in comp)
            {
                c.Complete();
            }
        }

        StartCoroutine(UnlockAnimation(scroll, gameObject));
    }

    /// <summary>
    /// Timeline: an optional centring or turn-back (0.5 or 0.2 seconds), then the effect and 0.1
    /// seconds, then a shake and a 1-second lock shrink with 1.05 seconds of waiting, then a
    /// three-step bounce and 0.4 seconds. With scrolling, that totals about 2.05 seconds. Each wait
    /// is followed by a check that ends the sequence if the object is gone.
    /// </summary>
    IEnumerator UnlockAnimation(bool scroll, GameObject gameObjectRef)
    {
        // Every early exit clears m_unlocking, so FixedUpdate can resume lock updates.
        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }

        float wait = 0;
        if (scroll && CenterOn != null)
        {
            CenterOn(transform);

            // flip it
            if (IsFlipped)
            {
                IsFlipped = false;
                HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms().Prop("rotation", new Vector3(0, -180, 0), true));
            }

            wait = 0.5f;
        }
        else if (IsFlipped)
        {
            // flip it
            var comp = HOTween.GetTweenersByTarget(gameObjectRef.transform, true);
            foreach (var c in comp)
            {
                c.Complete();
            }

            IsFlipped = false;
            HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms().Prop("rotation", new Vector3(0, -180, 0), true));

            wait = 0.2f;
        }

        yield return new WaitForSeconds(wait);

        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }

        // VFX
        if (VFX != null)
        {
            // The prefab's world position is used as a local offset, so the effect sits at the
            // same spot relative to each card.
            var pos = VFX.transform.position;
            effect = (GameObject)Instantiate(VFX);
            effect.transform.parent = transform;
            effect.transform.localPosition = pos;
        }
        yield return new WaitForSeconds(0.1f);

        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }

        // Shake, Rattle, Roll
        var tw = Util.MakeShake(transform, 1f, 0.25f, 0.05f);
        tw.Play();

        // Shrink the lock icon out
        if (State == CardState.VIP || State == CardState.NewVIP)
        {
            // The lock is switched on first so the shrink to zero scale can be seen. Its scale is
            // not restored afterwards.
            if (VIPLockFront != null && VIPLockFront.gameObject != null)
            {
                VIPLockFront.SetActive(true);
                HOTween.To(VIPLockFront.transform, 1f, new TweenParms().Prop("localScale", new Vector3(0, 0, 0)));
            }
        }
        else if (LockIcon != null && LockIcon.gameObject != null)
        {
            LockIcon.SetActive(true);
            HOTween.To(LockIcon.transform, 1f, new TweenParms().Prop("localScale", new Vector3(0, 0, 0)));
        }
        yield return new WaitForSeconds(0.7f + 0.35f);

        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }

        // Jiggle Wiggle
        var scale = transform.localScale;
        HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
                           .Prop("localScale", scale * 0.5f)
                           .OnComplete(t1 =>
                                       HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
                                                          .Prop("localScale", scale * 1.25f)
                                                          .OnComplete(t2 =>
                                                                      HOTween.To(gameObjectRef.transform, 0.2f,
                                                                                 new TweenParms().Prop("localScale",
                                                                                                       scale))))));
        yield return new WaitForSeconds(0.40f);

        m_unlocking = false;
    }

    /// <summary>
    /// Exemptions are checked in order: no bundle, the Coming Soon card, a forced unlock, then
    /// featured states. Otherwise the card is locked unless permanently unlocked. For example, a
    /// level-10 user and a level-12 bundle that was not purchased gives true.
    /// </summary>
    public virtual bool CanShowLock()
    {
        if (Bundle == null)
        {
            return false;
        }

        // Never show the lock for Coming Soon
        if (Bundle.Name == "ComingSoon")
        {
            return false;
        }

        // If we force it unlocked then we should be.
        if (ForceUnlocked)
        {
            return false;
        }

        // If this is a Featured card, return false always
        // since they can't be clicked on.
        if (State == CardState.Featured || State == CardState.FeaturedPointer)
        {
            return false;
        }

        // Evaluate level unlock...
        return !IsPermanentlyUnlocked();
    }

    /// <summary>
    /// A purchase unlocks the machine even when the level or VIP requirements are not met.
    /// </summary>
    public bool IsPermanentlyUnlocked()
    {
        return IsUnlocked() || Util.WasMachinePurchased(Bundle.Name);
    }

    /// <summary>
    /// Ignores State and looks only at points, so callers check for VIP states themselves.
    /// </summary>
    public bool CanShowVIPLock()
    {
        return !IsVIPRequirementSatisfied();
    }

    /// <summary>
    /// True only when the requirements were met without a purchase.
    /// </summary>
    public bool WasNaturallyUnlocked()
    {
        return (IsUnlocked() && !Util.WasMachinePurchased(Bundle.Name));
    }

    /// <summary>
    /// A VIP card needs both the level and the VIP points. Any other card needs only the level.
    /// </summary>
    private bool IsUnlocked()
    {
        // If this is a VIP card, we can also be locked if they haven't satisfied VIP
        if (State == CardState.VIP || State == CardState.NewVIP)
        {
            return IsLevelRequirementSatisfied() && IsVIPRequirementSatisfied();
        }

        return IsLevelRequirementSatisfied();
    }

    /// <summary>
    /// Uses &gt;=, so a level-12 user meets a level-12 bundle.
    /// </summary>
    private bool IsLevelRequirementSatisfied()
    {
        return UserManager.Instance.User.Level.LevelNum >= Bundle.Level;
    }

    private bool IsVIPRequirementSatisfied()
    {
        return UserManager.Instance.User.GetVIPPoints() >= VIPTier.PointRequirement;
    }

    /// <summary>
    /// Asks Unity's cache whether this bundle's URL is stored at the bundle's version.
    /// </summary>
    protected bool IsMachineCached()
    {
        var url = AssetBundleManager.GetBundleUrl(Bundle);
        return Caching.IsVersionCached(url, Bundle.Version);
    }

    /// <summary>
    /// Uses the same rule as Populate, except that it does not force the icon off for
    /// FeaturedPointer cards.
    /// </summary>
    public void UpdateDownloadIcon()
    {
        if (RemoteDownloadIcon != null && Bundle != null)
        {
            RemoteDownloadIcon.SetActive(!CanShowLock() && Bundle.LoadType.ToLower() == "remote" && !IsMachineCached());
        }
    }

    /// <summary>
    /// True for both deluxe sizes.
    /// </summary>
    public static bool IsDeluxe(Engine.CardSize size)
    {
        return (IsDeluxeTall(size) || IsDeluxeSmall(size));
    }

    public static bool IsDeluxeTall(Engine.CardSize size)
    {
        return (size == Engine.CardSize.DeluxeTall);
    }

    public static bool IsDeluxeSmall(Engine.CardSize size)
    {
        return (size == Engine.CardSize.DeluxeSmall);
    }
}
