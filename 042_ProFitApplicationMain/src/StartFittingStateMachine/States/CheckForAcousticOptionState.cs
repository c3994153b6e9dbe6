using Shared.Framework.MVVM;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Application.Main.Directors.Wpf;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    /// <summary>
    /// Checks for display of the Acoustic Options screen.
    /// This state also manages other responsibilities related to the presentation of the Acoustic Options screen,
    /// including receiver changes and clearing auto fit data.
    /// </summary>
    /// <seealso cref="StartFittingStateBase" />
    public class CheckForAcousticOptionState : StartFittingStateBase
    {
        private readonly IStateMachineContinuationScheduler _continuationScheduler;
        private readonly IBasicLog _logger = BasicLogManager.GetLogger<CheckForAcousticOptionState>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckForAcousticOptionState" /> class.
        /// </summary>
        /// <param name="stateMachine">An objected conforming to IStartFittingStateMachine.</param>
        /// <param name="continuationScheduler">Schedules continuation fittings.</param>
        public CheckForAcousticOptionState(IStartFittingStateMachine stateMachine, IStateMachineContinuationScheduler continuationScheduler)
            : base(stateMachine)
        {
            _continuationScheduler = continuationScheduler;
        }

        /// <summary>
        /// Enters the state and begins execution of the specific state.
        /// </summary>
        public override async Task<StartFittingStateBase> EnterAsync()
        {
            var fittingController = (ProFitFittingController)ProFitController.Instance.SessionController.FittingController;

            var receiverChangeSideManager = fittingController.FittingModel.SupportedFittingInstruments.Convert(fi => fi.ReceiverChangeSideManager);
            // RID receivers are read on every applicable side before any decision, so the view
            // choice below sees current receiver changes.
            await StateMachine.FittingSide.DoForApplicableSidesAsync(async side => (await receiverChangeSideManager[side].ReadAndUpdateRIDReceiver().ConfigureAwait(false))).ConfigureAwait(false);
            bool anyReceiverChangeRequiresProcessing = receiverChangeSideManager.Any(x => x.HasUnprocessedRIDReceiverChanges);

            // Null means no acoustic option screen is needed and the flow goes on to the formula
            // conflict check.
            var acousticOptionViewType = InitializeAcousticOptionsAndDetermineInitialViewType(anyReceiverChangeRequiresProcessing);

            if (acousticOptionViewType.HasValue)
            {
                // Auto fit data is checked only for a pure receiver change screen; declining to
                // clear it cancels the fitting.
                if (acousticOptionViewType == FittingViewType.CheckForReceiverChange)
                {
                    if (!await PrecheckAcousticOptionsFeatures().ConfigureAwait(false))
                    {
                        // Cancel flow triggered by user decision, abort fitting start process.
                        _logger.Info("User chose to cancel fitting instead of clearing auto fit data for receiver change.");
                        return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
                    }
                }

                // Navigation runs on the UI thread, and RID change processing is turned off there
                // once the screen returns, whatever the result.
                var acousticOptionsNavigationresult = System.Windows.Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        var result = ProFitController.Instance.NavigateToFitting(acousticOptionViewType.Value);

                        fittingController.RIDChangeManager.DisableRIDChangeProcessing();

                        return result;
                    });

                if (acousticOptionsNavigationresult != NavigationResult.Succeeded)
                {
                    return StateMachine.StateFactory.CreateStartFittingState<CancelFittingState>();
                }
                else
                {
                    // Marking the prompt as done stops it from opening again on the next start,
                    // unless the config switch keeps it pending.
                    if (AppConfigSettings.GetAppSettingBool("PreventInitialPromptsFromBeingMarkedCompleted") != true)
                    {
                        StateMachine.ActiveDeviceModels.ForEach(d => d.FittingConfiguration.AcousticOptionsPromptOccurred = true);
                    }

                    // When a receiver change invalidated components, this fitting stops and a
                    // continuation fitting of the matching type is scheduled (GetContinuationType).
                    if (acousticOptionsNavigationresult is AcousticOptionsNavigationResult aonr && aonr.ReceiverChangeInvalidatedComponents)
                    {
                        var startFittingAids = StateMachine.StartFittingAids;
                        FittingType originType = StateMachine.FittingType;
                        FittingType continuationType = GetContinuationType(originType);

                        _continuationScheduler.ScheduleContinuation(() =>
                        {
                            _logger.Info("Starting continuation fitting due to invalidated receiver results.");
                            CommUI.StartContinuationFitting(originType, continuationType, startFittingAids);
                        });

                        // The continuation runs after this state machine ends, which first goes
                        // through cursor restore.
                        return StateMachine.StateFactory.CreateStartFittingState<RestoreCursorState>();
                    }
                }
            }

            // Allow fitting to continue.
            return StateMachine.StateFactory.CreateStartFittingState<CheckForFittingFormulaConflictState>();
        }

        /// <summary>
        /// The fitting type that continues a fitting whose receiver change invalidated components.
        /// </summary>
        private static FittingType GetContinuationType(FittingType originType)
        {
            FittingType continuationType;

            switch (originType)
            {
                case FittingType.VirtualFitting:
                    continuationType = FittingType.VirtualFitting;
                    break;
                case FittingType.ApplySession:
                    continuationType = FittingType.VirtualFitting;
                    break;
                case FittingType.VirtualFittingPlus:
                    continuationType = FittingType.VirtualFittingPlus;
                    break;
                // The live fittings the launches give continue as the virtual ones do: a normal fitting as itself, one
                // connected to a saved session as a normal fitting.
                case FittingType.Normal:
                case FittingType.SessionConnect:
                    continuationType = FittingType.Normal;
                    break;
                case FittingType.DemoFitting:
                case FittingType.RIEchoService:
                case FittingType.SupportMode:
                case FittingType.SupportModeStandalone:
                    // These types support no receiver change; any other type is a fault in the flow.
                    throw new InvalidOperationException("These fitting types should not have supported a receiver change");
                default:
                    throw new ArgumentOutOfRangeException(nameof(originType), originType, "Unexpected origin type for a receiver change.");
            }

            return continuationType;
        }

        /// <summary>
        /// Priority order: acoustic options screen, then finishing a receiver change in progress,
        /// then the receiver change check, otherwise null.
        /// </summary>
        private FittingViewType? InitializeAcousticOptionsAndDetermineInitialViewType(bool receiverChangeProcessingRequired)
        {
            var showAcousticOptionsFittingConfigurationSettings = false;
            var requiresCompletionOfReceiverChangeAcousticOptions = false;

            foreach (var deviceModel in StateMachine.ActiveDeviceModels)
            {
                var receiverChangeInProgress = deviceModel.FittingConfiguration.ReceiverChangeInProgress;
                requiresCompletionOfReceiverChangeAcousticOptions |= receiverChangeInProgress;

                var displayAcousticOptionsFittingConfigurationSettings = false;

                // DAC devices open the screen while the prompt flag is clear; other devices never
                // show it and are only marked done with the default formula set.
                if (deviceModel.VirtualHearingAid.HearingAidConfiguration.ProductType == ProductType.DAC)
                {
                    displayAcousticOptionsFittingConfigurationSettings = !deviceModel.FittingConfiguration.AcousticOptionsPromptOccurred; // To align with RIC, requires flag be cleared to open.
                }
                else if (!deviceModel.FittingConfiguration.AcousticOptionsPromptOccurred)
                {
                    if (AppConfigSettings.GetAppSettingBool("PreventInitialPromptsFromBeingMarkedCompleted") != true)
                    {
                        deviceModel.FittingConfiguration.AcousticOptionsPromptOccurred = true;
                    }

                    SetFittingFormulaToDefault(deviceModel);
                }

                showAcousticOptionsFittingConfigurationSettings |= displayAcousticOptionsFittingConfigurationSettings;

                // Recommendations and the default formula are applied only on the first fitting,
                // so later starts keep the user's choices.
                if (displayAcousticOptionsFittingConfigurationSettings && deviceModel.FittingConfiguration.FittingProgress == FittingProgress.NotStarted)
                {
                    // Only perform this logic on first attempt.
                    var shellCode = deviceModel.MarketedHearingAidConfiguration.ShellCode;

                    if (shellCode == ShellCode.Code101)
                    {
                        // Keeping this method call for the Audibility check.
                        deviceModel.MarketedHearingAidController?.HearingAidController
                            .GetComponent<PRINOZO.VirtualFitting.Services.AcousticOptionsSelection.IAcousticOptionRecommendationService>()
                            ?.SetAcousticOptionsToRecommendations();
                    }
                    else if (shellCode == ShellCode.Code105)
                    {
                        // Modified to always set formula to stock at this point. The decision of whether or not a receiver
                        // change must occur must be deferred until the Snoop check returns. We can use the same method
                        // as a standard RIC fitting to defer prior to persistence.
                        ProFitController.Instance.SessionController.FittingController.Model.FittingInstruments[(FittingSide)deviceModel.Side]?.ReceiverChangeSideManager?.SetToRecommendedReceiverType();
                    }

                    // First time through, set formula to default for audi/linear if in Preferences.
                    FittingFormulaListManager.Instance.SetSidesPresentInFitting(StateMachine.FittingSide);
                    // Called after SetSidesPresentInFitting so the default formula reflects the
                    // sides in this fitting.
                    SetFittingFormulaToDefault(deviceModel);
                }
            }

            if (showAcousticOptionsFittingConfigurationSettings)
            {
                return FittingViewType.AcousticOptions_Container;
            }
            else if (requiresCompletionOfReceiverChangeAcousticOptions)
            {
                return FittingViewType.Component_Adjust_FindYourHearingAidResults;
            }
            else if (receiverChangeProcessingRequired)
            {
                return FittingViewType.CheckForReceiverChange;
            }

            return null;
        }

        /// <summary>
        /// Overwrites the formula position with the default from the patient data and current
        /// configuration.
        /// </summary>
        private void SetFittingFormulaToDefault(IDeviceModel deviceModel)
        {
            IPatientInformationFeature patientInformationFeature = deviceModel.VirtualHearingAid.GetComponent<IPatientInformationFeature>();
            IFittingConfigurationFeature fittingConfiguration = deviceModel.FittingConfiguration;

            FittingFormulaName newFittingFormula = FittingFormulaListManager.Instance.GetDefaultFittingFormula(
                patientInformationFeature,
                fittingConfiguration, null, null);

            fittingConfiguration.FittingFormula.Position = newFittingFormula;
        }

        /// <summary>
        /// Precheck. Some features, such as Auto-RIDLite and PatientFit require a CAP/CMP to function.
        /// If a receiver is moving away from stock with mic on a side where auto fit is enabled, the user is asked
        /// to clear the auto fit data and proceed with fitting, or to cancel the fitting.
        /// </summary>
        private async Task<bool> PrecheckAcousticOptionsFeatures()
        {
            var fittingDataManager = ((ProFitFittingController)ProFitController.Instance.SessionController.FittingController).Model.FittingDataManager;
            var autoFitManager = fittingDataManager.AutoFitManager;
            FittingSide supportedSide = fittingDataManager.SupportedSide;
            var fbcInitializationManager = fittingDataManager.FBCInitializationManager;

            var instruments = fittingDataManager.Instruments;
            var viewableInstruments = instruments.ViewFrom(supportedSide);
            var convertedInstruments = viewableInstruments.Convert(fi => fi.ReceiverChangeSideManager);
            // A side counts only when it has a resistive ID receiver and moves away from stock
            // with mic; moves to it need no clearing.
            var ifmToStockSide = convertedInstruments.GetTrueSide(
                (receiverChangeManager, side) =>
                {
                    if (receiverChangeManager.ResistiveIDReceiver == null)
                    {
                        return false;
                    }

                    var wasStockWithMic = receiverChangeManager.DeviceReceiverType == RicReceiverType.StockWithMic;

                    var isLeaveStockWithMic = receiverChangeManager.ResistiveIDReceiver.ReceiverType != RicReceiverType.StockWithMic;

                    // If the aid was moved "to" stock with mic, then any conflicts will be already be managed.
                    // Exceptionally, has to be compared with the resistive id receiver if there is one
                    return wasStockWithMic && isLeaveStockWithMic;
                });

            // The prompt is shown only when auto fit is enabled on at least one such side.
            if (autoFitManager.AutoFitResultCache.AutoFitEnabledSide.Intersect(ifmToStockSide) != FittingSide.None)
            {
                var message = supportedSide == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.ClearAutoFitBothDialogMessage) : UITranslator.GetString(ProFitStringKeys.ClearAutoFitSingleDialogMessage);

                var result = System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    return SimpleCustomWpfMessageBox.Show(
                        message,
                        UITranslator.GetString(ProFitStringKeys.ClearAutoFitDialogTitle),
                        MessageBoxButtons.OkCancel,
                        CustomMessageBoxIcon.FittingIcon,
                        "AutoFit_Clear_InitialAcousticOptions");
                });

                // Any answer other than OK, including closing the box, returns false and cancels
                // the fitting.
                if (result.Equals(CustomMessageBoxResult.OK))
                {
                    // User opted to clear the data for AutoFit.
                    // Clear the FBC, as it was not captured during the data gathering phase.
                    await fbcInitializationManager.Subroutines.ClearFeedbackCancellerAsync(ifmToStockSide).ConfigureAwait(false);

                    autoFitManager.AutoFitImplementation.ClearAutoFit(ifmToStockSide, autoFitManager.AutoFitResultCache);
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
}
}
