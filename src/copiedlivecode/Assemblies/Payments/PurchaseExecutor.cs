/*
 * Runs one purchase from a dialog and shows its outcome. Init stores the package and options;
 * Start, which needs Init first, hides both sub-dialogs and starts TryPurchase, which polls the
 * attempt each frame until it leaves Processing. Completion records purchase sizes and calls
 * ShowSuccess, which refreshes lobby and machine UI and either shows a celebration or closes at
 * once; failure calls ShowError. Close paths end in OnCloseInternal or the error handler, which
 * fire the caller's OnClose or OnError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

namespace Assets.Payments
{
    public class PurchaseExecutor : DialogView
    {
        public Action OnSuccess { get; set; }
        public Action OnError { get; set; }
        public Action OnClose { get; set; }

        public PurchaseMessageDialog MessageDialog;
        public PurchaseCelebrationDialog CelebrationDialog;

        private PurchasePackage m_package;
        private string m_source;
        private string m_detail;
        private bool m_showCelebration;

        /// <summary>
        /// Must run before Unity calls Start, since Start reads these fields to begin the purchase.
        /// </summary>
        public void Init(PurchasePackage package, string source, string detail = "", bool showCelebration = true)
        {
            m_package = package;
            m_source = source;
            m_detail = detail;
            m_showCelebration = showCelebration;
        }

        void Start()
        {
            MessageDialog.gameObject.SetActive(false);
            CelebrationDialog.gameObject.SetActive(false);
            // Hosted on UnityRunner rather than on this dialog, so the coroutine's lifetime
            // follows that runner.
            UnityRunner.Instance.StartCoroutine(TryPurchase(m_package, m_source, m_detail));
        }

        private IEnumerator TryPurchase(PurchasePackage package, string source, string detail)
        {
            PurchaseAttempt attempt = PlatformConstants.PurchaseManager.Purchase(package, source, detail);

            ShowWaiting(attempt);

            DateTime timeout = DateTime.UtcNow + TimeSpan.FromSeconds(30);
            bool timedOut = false;
            // After 30 seconds the error is shown once, but polling goes on, so a late completion
            // still records stats and calls ShowSuccess, and a late failure calls ShowError again.
            while (attempt.State == PurchaseAttempt.PurchaseState.Processing)
            {
                // Timeout?
                if (DateTime.UtcNow >= timeout && !timedOut)
                {
                    ShowError(attempt);
                    timedOut = true;
                }

                // Keep checking...
                yield return null;
            }

            if (attempt.State == PurchaseAttempt.PurchaseState.Complete)
            {
                // LargestPurchase only grows: with a stored 20, a price of 10 leaves 20 and a
                // price of 50 raises it to 50. LastPurchase is always overwritten.
                if (package.Price > UserManager.Instance.User.GetResource("LargestPurchase").Count)
                {
                    UserManager.Instance.User.GetResource("LargestPurchase").Count = package.Price;
                }
                UserManager.Instance.User.GetResource("LastPurchase").Count = package.Price;

                if (RTTournamentManager.Instance.IsConnected)
                {
                    RTTournamentManager.Instance.Rejoin();
                }

                ShowSuccess(attempt);
            }
            else
            {
                ShowError(attempt);
            }
        }

        public void ShowWaiting(PurchaseAttempt attempt)
        {
            if (MessageDialog != null)
            {
                MessageDialog.ShowWaiting();
            }
        }

        /// <summary>
        /// Ends any special deal by setting its end date to now, disables buy buttons and closes
        /// queued special-deal dialogs before showing the result.
        /// </summary>
        public void ShowSuccess(PurchaseAttempt attempt)
        {
            UILogic uiLogic = FindObjectOfType<UILogic>();
            PurchaseUILogic purchaseUi = FindObjectOfType<PurchaseUILogic>();

            UserManager.Instance.User.SetDate("SpecialDealEnd", System.DateTime.UtcNow);

            if (purchaseUi != null)
            {
                purchaseUi.ToggleBuyButtons(false);
            }

            List<DialogView> dialogs = uiLogic.DialogManager.GetQueuedDialogs().ToList();
            for (int i = 0; i < dialogs.Count; i++)
            {
                if (dialogs[i] is SpecialDealDialog)
                {
                    dialogs[i].Close();
                }
            }

            // With celebration on, the celebration dialog takes precedence over the message
            // dialog, and closing either runs OnCloseInternal; with it off, OnCloseInternal runs
            // immediately, before OnSuccess below.
            if (m_showCelebration)
            {
                if (CelebrationDialog != null)
                {
                    if (MessageDialog != null)
                    {
                        MessageDialog.gameObject.SetActive(false);
                    }
                    CelebrationDialog.gameObject.SetActive(true);
                    CelebrationDialog.SetData(attempt.Package);
                    CelebrationDialog.CloseButton.OnClick += OnCloseInternal;
                }
                else if (MessageDialog != null)
                {
                    MessageDialog.ShowSuccess();
                    MessageDialog.CloseButton.OnClick += OnCloseInternal;
                }

                PiggyBankLobbyLogic piggyBank = FindObjectOfType<PiggyBankLobbyLogic>();
                // Piggy-bank visuals refresh only when the PiggyBank experiment is 1.
                if (piggyBank != null && UserManager.Instance.GetExperiment("PiggyBank") == 1)
                {
                    piggyBank.UpdateCurrentPiggyBank();
                    piggyBank.UpdateCoinStack();
                }
                if (uiLogic.CurrentSlotMachineUI != null)
                {
                    uiLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
                    // Only hourly and mission machine UIs have extra resource displays to refresh.
                    if (uiLogic.CurrentSlotMachineUI is HourlyMachineSpecificUI)
                    {
                        (uiLogic.CurrentSlotMachineUI as HourlyMachineSpecificUI).UpdateResources();
                    }
                    else if (uiLogic.CurrentSlotMachineUI is MissionMachineSpecificUI)
                    {
                        (uiLogic.CurrentSlotMachineUI as MissionMachineSpecificUI).UpdateSecondaryResource();
                    }
                }
                LobbyMissionLogic lml = FindObjectOfType<LobbyMissionLogic>();
                if (lml != null)
                {
                    lml.UpdateSecondaryResource();
                }
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
                SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
            }
            else
            {
                OnCloseInternal();
            }

            // OnSuccess fires after the dialog is shown or already closed, whether or not
            // celebration is on.
            if (OnSuccess != null)
            {
                OnSuccess();
            }
            ChallengeManager.Instance.UpdatePurchaseChallenge(uiLogic, UserManager.Instance.User, true);
        }

        /// <summary>
        /// Close path for success: closes the view, then for packages that grant Credits schedules
        /// success-trigger notifications and may open a special offer, and finally calls OnClose.
        /// </summary>
        private void OnCloseInternal()
        {
            Close();

            if (m_package.GetGrantValue("Credits") > 0)
            {
                TriggerParams @params = new TriggerParams();
                IncentiveManager.Instance.ScheduleTriggeredNotifications<BuyPageSuccessTrigger, TriggerParams>(@params);

                SpecialOffer offer = SpecialOfferManager.Instance.GetActiveOffer<BuyPageSuccessTrigger, TriggerParams>(new TriggerParams());
                if (offer != null)
                {
                    UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(offer));
                }
            }

            if (OnClose != null)
            {
                OnClose();
            }
        }

        /// <summary>
        /// Refreshes VIP data on every close, error paths included, before the base closes the
        /// view.
        /// </summary>
        public override void Close()      
        {           
            UserManager.Instance.UpdateVIPData();
            base.Close();
        }

        /// <summary>
        /// With a message dialog, closing and OnError wait for the player's close click; without
        /// one they happen immediately. Either way, an active cancel-trigger offer opens unless the
        /// package name contains "auto".
        /// </summary>
        private void ShowError(PurchaseAttempt attempt)
        {
            if (MessageDialog != null)
            {
                MessageDialog.ShowError(attempt.Package.PlatformId);
                MessageDialog.CloseButton.OnClick += delegate()
                {
                    if (base.gameObject != null)
                    {
                        Close();
                    }

                    if (OnError != null)
                    {
                        OnError();
                    }
                };
            }
            else
            {
                Close();
                if (OnError != null)
                {
                    OnError();
                }
            }

            SpecialOffer offer = SpecialOfferManager.Instance.GetActiveOffer<BuyPageCancelTrigger, TriggerParams>(new TriggerParams());
            if (offer != null && !m_package.Name.Contains("auto"))
            {
                UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(offer));
            }
        }
    }
}
