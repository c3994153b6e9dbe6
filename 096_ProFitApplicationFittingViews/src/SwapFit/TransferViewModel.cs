/*
 * Drives the transfer step of a swap-fit wizard. GoForward raises BeforeTransferStarted, mutes the
 * instruments while recording their earlier mute states, and turns off pending-change assertions.
 * It then runs smart copy on eligible sides, subscribes to the executor's events and begins on
 * Left if that side is included, otherwise on Right. A completion event after Left starts Right
 * when Right is included; the final completion restores mute states, unhooks the handlers, clears
 * the assertion suppression, marks the transfer complete and executes the next command. While the
 * step is active, live-disconnect events switch between disconnected and reconnected states, and
 * those states decide whether the wizard can cancel, go back or go forward.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.SwapFit;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.SwapFit
{
    public class TransferViewModel : BinauralFittingViewModel, ISwapFitWizardViewModel, ITransferViewModel
    {
        private bool _hasTransferStarted;
        /// <summary>
        /// Set only by the final successful completion, and cleared again by SetReconnectedState.
        /// </summary>
        private bool _hasTransferCompleted;

        private readonly IFeatureCommandExecutor _featureCommandExecutor;

        /// <summary>
        /// Holds each side's mute state from before the transfer. The ContainsKey guard keeps the
        /// first recorded value if GoForward runs again, so a later call cannot record the
        /// forced-mute state as the one to restore.
        /// </summary>
        private readonly Dictionary<FittingSide, bool>
            _muteStateToRestore = new Dictionary<FittingSide, bool>();

        /// <summary>
        /// Receives a percentage and a side; SetReconnectedState calls it with 0 and Undefined to
        /// reset the display.
        /// </summary>
        private readonly Action<int, FittingSide> _updateProgress;
        private readonly ICommand _nextCommand;
        private readonly ICopyHelper _copyHelper;
        private readonly FittingLogicCore.FeatureCommandParameters.SwapFitWizardData _swapFitWizardData;
        /// <summary>
        /// Set by SetDisconnectedState and cleared by SetReconnectedState. It allows cancelling
        /// during a transfer and makes an Aborted completion end quietly.
        /// </summary>
        private bool _atLeastOneInstrumentDisconnected;
        private string _aidsDisconnectedString;
        private bool _exceptionOccurredDuringTransfer;

        public TransferViewModel(
            FittingLogicCore.FeatureCommandParameters.SwapFitWizardData wizardData,
            IFeatureCommandExecutor featureCommandExecutor,
            Action<int, FittingSide> updateProgress,
            ICommand nextCommand,
            ICopyHelper copyHelper,
            IFittingViewModelContext context)
            : base(context)
        {
            SwapFitSide = wizardData.SwapFitSide;
            _featureCommandExecutor = featureCommandExecutor;
            // The executor gets the wizard data here, before any Begin call.
            _featureCommandExecutor.SetFeatureParameter(wizardData);
            _updateProgress = updateProgress;
            _nextCommand = nextCommand;
            _copyHelper = copyHelper;
            _swapFitWizardData = wizardData;
        }

        protected override void SetActive()
        {
            base.SetActive();

            // Only sides that have a virtual hearing aid are watched. SetInactive removes the
            // handlers under the same conditions so that subscriptions stay paired.
            if (RightFI.VirtualHearingAid != null)
            {
                RightFI.LiveDisconnectedModeChanged += LiveDisconnnectedModeChanged;
            }

            if (LeftFI.VirtualHearingAid != null)
            {
                LeftFI.LiveDisconnectedModeChanged += LiveDisconnnectedModeChanged;
            }
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            if (RightFI.VirtualHearingAid != null)
            {
                RightFI.LiveDisconnectedModeChanged -= LiveDisconnnectedModeChanged;
            }

            if (LeftFI.VirtualHearingAid != null)
            {
                LeftFI.LiveDisconnectedModeChanged -= LiveDisconnnectedModeChanged;
            }
        }

        public string AidsDisconnectedString
        {
            get => _aidsDisconnectedString;
            set => SetProperty(ref _aidsDisconnectedString, value);
        }

        /// <summary>
        /// A single-side swap uses the wording for one aid; a binaural swap uses the wording for
        /// both.
        /// </summary>
        public string RemoveAidsString => SwapFitSide != FittingSide.Binaural ?
                UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Remove_Ts) :
                UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Remove_TP);

        public string DoNotDisconnectAidsString => SwapFitSide != FittingSide.Binaural ?
                UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Do_NO_Remove_Ts) :
                UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Do_NO_Remove_TP);

        public bool HasTransferStarted
        {
            get => _hasTransferStarted;
            set => SetProperty(ref _hasTransferStarted, value);
        }

        public event EventHandler BeforeTransferStarted;

        private void OnBeforeTransferStarted()
        {
            BeforeTransferStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evaluates to true before the transfer starts, or after it starts if a disconnect was
        /// recorded or an exception was reported.
        /// </summary>
        public bool CanBeCanceled => !HasTransferStarted || (HasTransferStarted && _atLeastOneInstrumentDisconnected) || (HasTransferStarted && _exceptionOccurredDuringTransfer);

        public bool CanGoForward
        {
            // Forward is available before starting (to start the transfer) and again after
            // completion; while the transfer is running, it is not.
            get { return !HasTransferStarted || _hasTransferCompleted; }
        }

        public bool CanGoBack
        {
            get { return !HasTransferStarted; }
        }

        public string ForwardText => UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Start_Transfer);

        public string Title => HasTransferStarted ? 
                    UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Transfer_Status):
                    UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Transfer_TheS);

        public bool IsWaitingForGoForwardNotification
        {
            get { return !_hasTransferCompleted; }
        }

        /// <summary>
        /// The mute state is recorded before anything else touches the instruments. Started is set
        /// and announced before the copy and Begin run, so the UI disables going back before the
        /// transfer starts.
        /// </summary>
        public void GoForward()
        {
            OnBeforeTransferStarted();
            MuteFittingInstruments();
            PrepDevicesForSwapFit();
            
            BasicLogManager.GetLogger(GetType())
                .Info(FormattableString.Invariant($"Starting Swap Fit {SwapFitSide}").MakeSummaryString());
            
            HasTransferStarted = true;
            RaisePropertyChangeNotifications();

            PerformSmartCopyOnAnyEligibleSide();

            // The abort path, the eaten-exception path and the final-completion path all unhook
            // these handlers. After those paths, a later GoForward does not add a second copy of
            // each handler.
            _featureCommandExecutor.FeatureCommandProgress +=
                FeatureCommandExecutor_FeatureCommandProgress;

            _featureCommandExecutor.FeatureCommandCompleted +=
                FeatureCommandExecutor_FeatureCommandCompleted;

            _featureCommandExecutor.UnexpectedExceptionEaten +=
                FeatureCommandExecutor_UnexpectedExceptionEaten;

            // Left always goes first when it is included; the completion handler then starts
            // Right. For Binaural this gives Begin(Left) and then Begin(Right); for Right alone it
            // gives Begin(Right).
            _featureCommandExecutor.Begin(SwapFitSide.IsSideIncluded(FittingSide.Left)
                ? FittingSide.Left
                : FittingSide.Right);
        }

        public FittingSide SwapFitSide { get; }
        public bool ShowSwapFitProgress => true;

        private void FeatureCommandExecutor_UnexpectedExceptionEaten(object sender,
            UnexpectedExceptionEatenEventArgs e)
        {
            UnhookFeatureCommandExecutorEventHandlers();

            _exceptionOccurredDuringTransfer = true;
            RaisePropertyChangeNotifications();

            // The state is updated and announced first. Then the original exception is wrapped
            // under a translated message and thrown to whatever raised the event.
            throw new Exception(UITranslator.GetString(ProFitStringKeys.proFitStringID_FITT_AidAsmLayCom), e.Exception);
        }

        private void FeatureCommandExecutor_FeatureCommandProgress(object sender, FeatureCommandProgressArgs e)
        {
            // Progress reports that lack a side or a percentage are ignored; both values are
            // nullable.
            if (e.Side == null || e.PercentComplete == null)
            {
                return;
            }

            // Convert.ToInt32 rounds a decimal to the nearest even number on ties: 42.5 gives 42
            // and 43.5 gives 44.
            _updateProgress.Invoke(Convert.ToInt32((decimal)e.PercentComplete), (FittingSide)e.Side);
        }

        private void FeatureCommandExecutor_FeatureCommandCompleted(object sender, FeatureCommandCompletedEventArgs e)
        {
            // && binds tighter than ||. A plain Aborted status ends quietly only when a disconnect
            // was recorded; AbortedWhileTransferIsNotInActionState always ends quietly. An Aborted
            // status with no disconnect falls through to the steps below.
            if (e.FeatureCommandCompletedStatus == FeatureCommandCompletedStatus.Aborted &&
                _atLeastOneInstrumentDisconnected
                ||
                e.FeatureCommandCompletedStatus == FeatureCommandCompletedStatus.AbortedWhileTransferIsNotInActionState)
            {
                UnhookFeatureCommandExecutorEventHandlers();
                return;
            }

            // When the left pass has finished and Right is included, the right pass starts and the
            // handlers stay hooked for its completion.
            if (SwapFitSide.IsSideIncluded(FittingSide.Right) && e.LeftCompletedInfo != null)
            {
                _featureCommandExecutor.Begin(FittingSide.Right);
                return;
            }

            try
            {
                // If restoring the mute state fails, it is treated as a lost connection: the
                // disconnected state is set, the change is announced, a communications exception
                // is reported to the swap side's error services, and the exception is rethrown.
                RestorePreviousMuteState();
            }
            catch (Exception)
            {
                SetDisconnectedState();
                RaisePropertyChangeNotifications();
                Instruments[SwapFitSide].SideCommServices.GetInterface<ISideErrorAndExceptionServices>()
                    .HandleException(new CommunicationsException());

                throw;
            }

            UnhookFeatureCommandExecutorEventHandlers();

            // Assertion suppression is lifted only on this successful path.
            CleanUpPostSwapFit();

            _hasTransferCompleted = true;

            RaisePropertyChangeNotifications();

            // Dispatcher.Invoke runs the next command on the UI thread, whichever thread raised
            // the completion.
            System.Windows.Application.Current.Dispatcher.Invoke(() => _nextCommand.Execute(null));
        }

        private void LiveDisconnnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
        {
            // Senders that are not a FittingInstrument are ignored.
            var instrument = sender as FittingInstrument;
            if (instrument == null)
            {
                return;
            }

            // Any side dropping enters the disconnected state. A reconnect resets only once the
            // other side is absent or can communicate: if both sides dropped and Left returns
            // while Right is still down, the state stays disconnected.
            if (!e.IsConnected)
            {
                SetDisconnectedState();
            }
            else if (GetInstrument(instrument.Side.GetOtherSide()).VirtualHearingAid == null ||
                     GetInstrument(instrument.Side.GetOtherSide()).CanCommunicateWithLiveInstrument)
            {
                // if the other instrument is non-existant or is connected
                if (_atLeastOneInstrumentDisconnected)
                {
                    // Clearing started and completed lets the wizard offer to start the transfer
                    // again.
                    SetReconnectedState();
                }
            }

            RaisePropertyChangeNotifications();
        }

        private void UnhookFeatureCommandExecutorEventHandlers()
        {
            
            _featureCommandExecutor.FeatureCommandProgress -=
                FeatureCommandExecutor_FeatureCommandProgress;

            _featureCommandExecutor.FeatureCommandCompleted -=
                FeatureCommandExecutor_FeatureCommandCompleted;

            _featureCommandExecutor.UnexpectedExceptionEaten -=
                FeatureCommandExecutor_UnexpectedExceptionEaten;
        }

        private void MuteFittingInstruments()
        {
            SwapFitSide.DoForApplicableDORMEREX2Sides(side =>
            {
                var muteSideManager = GetInstrument(side).MuteSideManager;

                if (!_muteStateToRestore.ContainsKey(side.ToFittingSide()))
                {
                    // The key is converted to FittingSide so that RestorePreviousMuteState can
                    // look the instrument up again through ToPrinozo.
                    _muteStateToRestore.Add(side.ToFittingSide(), muteSideManager.InstrumentMuted);
                }

                muteSideManager.SetMuteState(true);
            });
        }

        private void PrepDevicesForSwapFit()
        {
            SwapFitSide.DoForApplicableDORMEREX2Sides(side =>
            {
                // Pending-change assertions stay off for the whole transfer, until
                // CleanUpPostSwapFit runs.
                GetInstrument(side).SuppressPendingChangeAssertions = true;
            });
        }

        private void CleanUpPostSwapFit()
        {
            SwapFitSide.DoForApplicableDORMEREX2Sides(side =>
            {
                GetInstrument(side).SuppressPendingChangeAssertions = false;
            });
        }

        private void RestorePreviousMuteState()
        {
            foreach (var muteStatePair in _muteStateToRestore)
            {
                GetInstrument(muteStatePair.Key.ToPrinozo()).MuteSideManager.SetMuteState(muteStatePair.Value);
            }
        }

        private void PerformSmartCopyOnAnyEligibleSide()
        {
            // SmartCopySide is separate from SwapFitSide. For each side it includes, the saved
            // session's controller is copied into the current instrument's controller.
            _swapFitWizardData.SmartCopySide.DoForApplicableSides(
                side =>
                {
                    _copyHelper.DoSmartCopyFitting(_swapFitWizardData.SavedSessionData[side].MarketedHearingAidController, Instruments[side].MarketedHearingAidController, side);
                });
        }

        private void SetReconnectedState()
        {
            // Returns the step to its pre-transfer state and clears the disconnect message and the
            // progress display.
            _atLeastOneInstrumentDisconnected = false;
            AidsDisconnectedString = string.Empty;
            _hasTransferCompleted = false;
            HasTransferStarted = false;
            _updateProgress.Invoke(0, FittingSide.Undefined);
        }

        private void SetDisconnectedState()
        {
            _atLeastOneInstrumentDisconnected = true;
            // The earlier mute states are restored as soon as a disconnect is seen, without
            // waiting for the transfer to end.
            RestorePreviousMuteState();
            AidsDisconnectedString = UITranslator.GetString(ProFitStringKeys.proFitStringID_SWFT_Aids_Disconnected);
        }

        /// <summary>
        /// Every property raised here is computed or depends on private flags, so each one must be
        /// announced explicitly whenever those flags change.
        /// </summary>
        private void RaisePropertyChangeNotifications()
        {
            RaisePropertyChanged(nameof(HasTransferStarted));
            RaisePropertyChanged(nameof(CanGoBack));
            RaisePropertyChanged(nameof(CanGoForward));
            RaisePropertyChanged(nameof(CanBeCanceled));
            RaisePropertyChanged(nameof(IsWaitingForGoForwardNotification));
            RaisePropertyChanged(nameof(Title));
        }

    }

}
