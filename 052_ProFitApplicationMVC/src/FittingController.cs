/*
 * Builds the fitting stage of a session on a shared data manager and routes its events to views
 * and dialogs. InitializeFitting creates a FittingDataManager for the supported side, hands it to
 * the model, and then calls OnStateInitialized to subscribe handlers to each instrument, both best
 * fitters and the voice download manager. Dispose removes the same handlers again.
 * GetFinalDestination turns generic view requests into concrete fine tuning or streaming views
 * from preset environment and hidden preferences. A flag shared between
 * RunSavePromptsForDisconnectedInstruments and the pending-changes handler makes the success
 * notice appear once, after every pending write has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using ProFit.Application.FittingLogicCore;
using static ProFit.Application.FittingLogicCore.Managers.VoiceIndicatorsDownloadManager;
using ProFit.Application.MVC.Controllers;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem.OfficeSystem;
using ProFit.OfficeSystem.OfficeSystem.Items;
using PRINOZO.VirtualFitting.Services.PresetMovement.Implementation;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;
using CrosDeviceType = PRINOZO.Common.ComponentFramework.Data.CrosDeviceType;
using FittingFormulaName = PRINOZO.VirtualFitting.ComponentFramework.Data.FittingFormulaName;

using ProFit.Controls.CustomMessageCore;

namespace ProFit.Application.MVC
{
    [InheritedExport]
    public abstract class FittingController : Controller<FittingModel, IFittingView, FittingViewType, SessionControllerBase>, IFittingController
    {
        #region Fields

        /// <summary>
        /// Injected by the subclass and kept for the controller's lifetime; it is passed into every
        /// FittingDataManager this controller creates and is used to route exceptions.
        /// </summary>
        private readonly ICommunicationsServiceProvider _commServices;

        /// <summary>
        /// Holds the hidden preferences that GetFinalDestination reads to choose between table,
        /// slider and quick-fit views.
        /// </summary>
        private readonly HiddenUserPreferencesFacade _hiddenUserPrefs = new HiddenUserPreferencesFacade();

        /// <summary>
        /// Are we currently waiting to notify the user that changes were saved after the disconnect prompt?
        /// </summary>
        private bool _WaitingToShowSuccessfulSaveMessage;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// A subclass passes in the session controller that owns this fitting and the
        /// communications services.
        /// </summary>
        protected FittingController(SessionControllerBase parent,
            ICommunicationsServiceProvider commServices)
            : base(parent)
        {
            _commServices = commServices;
            // DefaultViewType is static on the generic base, so this sets the default for every
            // controller of that generic type, not only this instance.
            Controller<FittingModel, IFittingView, FittingViewType>.DefaultViewType = FittingViewType.Default;
        }

        #endregion Constructors

        #region Abstract Methods
        /// <summary>
        /// A subclass supplies the header image; an instance can pass this method as the image
        /// delegate to the static GetCommonReportData.
        /// </summary>
        protected abstract ImageSource GetCommonReportDataHeaderImage();

        /// <summary>
        /// Get a GraphDisplayModeTitle which is specific to the product type, and depends on side too.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        protected abstract string GetGraphDisplayModeTitle(Side side);

        /// <summary>
        /// A subclass decides what counts as being in a fitting.
        /// </summary>
        public abstract bool IsInFitting { get; }

        /// <summary>
        /// Asks user for permission to make changes to reserve gain (causing fit to cancel out)
        /// </summary>
        protected abstract void LeftBestFitter_NeedsPermissionToModifyReserveGain(ref bool allow);

        /// <summary>
        /// Asks user for permission to make changes to reserve gain (causing fit to cancel out)
        /// </summary>
        protected abstract void RightBestFitter_NeedsPermissionToModifyReserveGain(ref bool allow);

        #endregion Abstract Methods

        #region Properties

        public ICommunicationsServiceProvider CommServices
        {
            get
            {
                return _commServices;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Detaches everything that OnStateInitialized attached. It skips the detaching when the
        /// model or its data manager was never set, for example when InitializeFitting did not run.
        /// </summary>
        public override void Dispose()
        {
            if (Model != null)
            {
                // Clears the global undo stacks so that undo entries from this fitting do not
                // remain after it is gone.
                GlobalFittingData.Instance.UndoMgr.ClearStacks();

                Model.ExperienceLevelChangePrompt -= Model_ExperienceLevelChangePrompt;

                if (Model.FittingDataManager != null)
                {
                    // Unsubscribes from each instrument, mirroring the loop in OnStateInitialized,
                    // so the disposed controller no longer receives pending-write or formula
                    // events.
                    Model.FittingDataManager.Instruments.ForEach(i =>
                    {
                        i.SideCommServices.GetInterface<ISideConnectionStatusServices>().HasPendingChangesToWriteChanged -=
                            FittingController_HasPendingChangesToWriteChanged;
                        i.ModelAndTargetParameters.FittingFormulaChanged -= ModelAndTargetParameters_FittingFormulaChanged;
                    });
                    Model.FittingDataManager.Instruments.Left.BestFitter.NeedsPermissionToModifyReserveGain -=
                        LeftBestFitter_NeedsPermissionToModifyReserveGain;
                    Model.FittingDataManager.Instruments.Right.BestFitter.NeedsPermissionToModifyReserveGain -=
                        RightBestFitter_NeedsPermissionToModifyReserveGain;

                    Model.FittingDataManager.VoiceIndicatorsDownloadManager.VoiceLanguageChangeRequested -=
                        VoiceIndicatorsDownloadManagerOnVoiceLanguageChangeRequested;
                }
            }

            // base.Dispose runs only after every handler has been detached.
            base.Dispose();
        }

        /// <summary>
        /// Both overloads hand the exception to the communications manager and return its result;
        /// one takes a FittingSide and the other a Side.
        /// </summary>
        public bool HandleExceptionIfNeeded(FittingSide side, Exception exception)
        {
            return CommServices.CommunicationsManager.HandleExceptionIfNeeded(side, exception);
        }

        public bool HandleExceptionIfNeeded(Side side, Exception exception)
        {
            return CommServices.CommunicationsManager.HandleExceptionIfNeeded(side, exception);
        }

        /// <summary>
        /// Order matters here. The data manager must be given to Model.Initialize before
        /// OnStateInitialized, because that method reads Model.FittingDataManager to subscribe its
        /// handlers.
        /// </summary>
        internal void InitializeFitting(BinauralFittingCondition fittingCondition)
        {
            BasicLogManager.GetLogger(GetType()).Info("Initializing FittingModel");
            // The manager covers only the side or sides that the fitting condition supports.
            var fittingDataManager = CreateFittingDataManager(fittingCondition.FittingConditions.SupportedSide);
            Model.Initialize(fittingCondition, fittingDataManager);
            // When no client is current, the null-conditional skips the cache reset.
            OfficeSystemRoot.Instance.CurrentClient?.ResetSessionCache();
            OnStateInitialized();
            // Each new fitting starts with the patient indicators hidden.
            DisplayPatientIndicators = false;
        }


        public bool DisplayPatientIndicators { get; set; }

        /// <summary>
        /// The view factory builds the requested view type and binds it to this controller.
        /// </summary>
        protected override IFittingView CreateView(FittingViewType viewType)
        {
            return AppController.Instance.ViewFactory.CreateFittingView(this, viewType);
        }

        /// <summary>
        /// Maps a requested view to the one to show; any type not handled here goes to the base
        /// mapping.
        /// </summary>
        protected override FittingViewType GetFinalDestination(FittingViewType viewType)
        {
            switch (viewType)
            {
                case FittingViewType.FineTuningHeader:
                    // Either side may have no virtual hearing aid, and that side is then left out
                    // of the music check.
                    var leftVHA = Model.LeftFittingInstrument.VirtualHearingAid;
                    var rightVHA = Model.RightFittingInstrument.VirtualHearingAid;
                    // If either side's current preset is a Music environment, the music tables win
                    // over the preference. For example, left preset in Music and right preset in
                    // any other environment gives MusicFineTuningTables.
                    if (
                        (leftVHA != null
                            && PresetUtils.GetPresetEnvironment(leftVHA, Model.LeftFittingInstrument.CurrentPresetIndex) ==
                            PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Music)
                        || (rightVHA != null
                            && PresetUtils.GetPresetEnvironment(rightVHA, Model.RightFittingInstrument.CurrentPresetIndex) ==
                            PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Music))
                    {
                        return FittingViewType.MusicFineTuningTables;
                    }

                    // Without a music preset, a true DefaultFineTuningForOpal2TablesVsSliders
                    // gives FineTuning and false gives FineTuningTables.
                    return _hiddenUserPrefs.DefaultFineTuningForOpal2TablesVsSliders
                        ? FittingViewType.FineTuning
                        : FittingViewType.FineTuningTables;
                case FittingViewType.AudioStreaming:
                    // The quick-fit preference is checked first. When it is true, the sliders
                    // preference is not consulted.
                    if (_hiddenUserPrefs.DefaultStreamingIsQuickFit)
                        return FittingViewType.AudioStreamingQuickFit;
                    return _hiddenUserPrefs.DefaultStreamingFineTuningSlidersView
                        ? FittingViewType.AudioStreamingFineTuningSliders
                        : FittingViewType.AudioStreamingFineTuningTables;
                default:
                    return base.GetFinalDestination(viewType);
            }
        }

        /// <summary>
        /// Virtual so a subclass can add its own subscriptions. Each handler attached here is
        /// detached in Dispose, so a subscription added here needs a matching removal there.
        /// </summary>
        protected virtual void OnStateInitialized()
        {
            Model.ExperienceLevelChangePrompt += Model_ExperienceLevelChangePrompt;
            Model.FittingDataManager.Instruments.ForEach(i =>
            {
                i.SideCommServices.GetInterface<ISideConnectionStatusServices>().HasPendingChangesToWriteChanged +=
                    FittingController_HasPendingChangesToWriteChanged;
                i.ModelAndTargetParameters.FittingFormulaChanged += ModelAndTargetParameters_FittingFormulaChanged;
            });
            // Each side's best fitter has its own handler, so a permission prompt can be specific
            // to the side.
            Model.FittingDataManager.Instruments.Left.BestFitter.NeedsPermissionToModifyReserveGain +=
                LeftBestFitter_NeedsPermissionToModifyReserveGain;
            Model.FittingDataManager.Instruments.Right.BestFitter.NeedsPermissionToModifyReserveGain +=
                RightBestFitter_NeedsPermissionToModifyReserveGain;
            Model.FittingDataManager.VoiceIndicatorsDownloadManager.VoiceLanguageChangeRequested +=
                VoiceIndicatorsDownloadManagerOnVoiceLanguageChangeRequested;
        }

        /// <summary>
        /// AppController.Instance.BeginInvoke is handed to the manager as its way to post work back
        /// through the application controller.
        /// </summary>
        protected FittingDataManager CreateFittingDataManager(FittingSide supportedSide)
        {
            return new FittingDataManager(AppController.Instance.BeginInvoke, _commServices, supportedSide);
        }

        /// <summary>
        /// Static, so report code can build the shared header data from any model without a
        /// controller instance.
        /// </summary>
        public static CommonReportData GetCommonReportData(FittingModel model, VersionNumberProvider versionNumberProvider, Func<ImageSource> getReportHeaderImage)
        {
            var commonData = new CommonReportData
            {
                SoftwareVersion = versionNumberProvider.ProFitVersionDisplayShort,
                Software = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.C33F61C0_9318_4D65_B2EA_87C06E042D72),
            };

            // With no current client, both names become empty strings rather than null.
            var client = OfficeSystemRoot.Instance.CurrentClient;

            if (client != null)
            {
                commonData.ClientFirstName = client.FirstName;
                commonData.ClientLastName = client.LastName;
            }
            else
            {
                commonData.ClientFirstName = string.Empty;
                commonData.ClientLastName = string.Empty;
            }

            // When the default birthdate is in use, DateTime.MinValue is stored in its place
            // instead of the stored date.
            if (BirthDateManager.IsUsingDefaultBirthdate)
            {
                commonData.ClientBirthdate = DateTime.MinValue;
            }
            else
            {
                commonData.ClientBirthdate = BirthDateManager.GetBirthDate(false);
            }

            // The image comes from the caller's delegate, which is invoked once per report.
            commonData.ReportHeaderImage = getReportHeaderImage();
            return commonData;
        }

        /// <summary>
        /// Copies right onto left. The destination is the left side, and the left context's current
        /// preset index is recorded as copyMoveFromIndex.
        /// </summary>
        public void CopyRToL()
        {
            PerformCopy(() => Model.CopyRightToLeft(), Side.Left, Model.LeftContext.CurrentPresetIndex);
        }

        /// <summary>
        /// Copies left onto right. The destination is the right side, and the right context's
        /// current preset index is recorded.
        /// </summary>
        public void CopyLToR()
        {
            PerformCopy(() => Model.CopyLeftToRight(), Side.Right, Model.RightContext.CurrentPresetIndex);
        }

        /// <summary>
        /// Nothing happens unless the model supports InstrumentCopy. Otherwise the copy runs inside
        /// an event transaction on the destination instrument, which carries session-note details
        /// and undo text.
        /// </summary>
        private void PerformCopy(Action copyAction, Side destinationSide, int presetIndex)
        {
            if (Model.SupportsFeature(FittingFeatures.InstrumentCopy))
            {
                var eventTransaction = new EventTransactionContext(TransactionType.PresetMoveCopy);
                // copyMoveToIndex is left null; only the preset index passed in by the caller is
                // recorded.
                eventTransaction.SessionNotesAdjustmentContext = new PresetMoveCopySessionNotesAdjustmentContext(
                    new PresetMoveCopySessionNotesAdjustmentDetails(
                        SessionAdjustmentCategory.PresetCopy), destinationSide.ToFittingSide(), copyMoveFromIndex: presetIndex, copyMoveToIndex: null);
                eventTransaction.UndoText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys
                    .A49AC88B_5E28_4537_A287_A1CE9AD439F0);

                // The using declaration disposes the transaction at the end of the if block, after
                // the copy or after the catch has set its undo operation.
                using var transaction = Model.FittingDataManager.Instruments[destinationSide].CreateEventTransaction(eventTransaction);
                try
                {
                    // Only CopyMovePresetException is caught here; any other exception leaves the
                    // method and the transaction is still disposed.
                    copyAction();
                }
                catch (CopyMovePresetException e)
                {
                    // The alert is prefixed with the translated name of the destination side,
                    // followed by the translated text for the exception's message key.
                    var sidePrefix = destinationSide == Side.Right
                        ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.__Right)
                        : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.__Left);
                    CurrentView.AlertToMemoryEnvironmentChangeFailure($"{sidePrefix}: {NGTranslationUtils.GetDormerex2String(e.MessageStringKey)}");
                    // something unexpected - user has changed mems between initiating action on digital side
                    // and back to our side - abort the copy process
                    eventTransaction.UndoOperation = UndoOperation.DiscardChange;
                }
            }
        }

        /// <summary>
        /// Prompts the user about the experience level change.  Should try to use the message passed as an argument otherwise not used.
        /// </summary>
        /// <returns>true if the user has agreed to allow this change</returns>
        private bool Model_ExperienceLevelChangePrompt(string message)
        {
            // The view's answer is returned as the result, which decides whether the model goes
            // ahead with the experience level change.
            return CurrentView.PromptToAllowExperienceLevelChange(message);
        }

        private void VoiceIndicatorsDownloadManagerOnVoiceLanguageChangeRequested(object sender,
            VoiceLanguageDownloadEventArgs args)
        {
            // The event arguments are passed straight to the view's download dialog.
            CurrentView.ShowVoiceIndicatorsDownloadDialog(args);
        }

        /// <summary>
        /// Reacts to a change of fitting formula on one side by checking that side's measured
        /// audiogram against the new formula.
        /// </summary>
        private void ModelAndTargetParameters_FittingFormulaChanged(object sender, FittingFormulaChangedEventArgs e)
        {
            var instrument = Model.FittingDataManager.Instruments[e.Side];

            // The check is skipped for a side without a virtual hearing aid and for a side whose
            // CROS device type is Opposite.
            if (instrument.VirtualHearingAid != null
                && instrument.CrosDeviceType != CrosDeviceType.Opposite)
            {

                var audiogram = instrument.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.PatientInfo.IPatientInformationFeature>().GetAudiogramForSide(e.Side);

                // Estimated points are removed first, so validity is judged on measured data only.
                audiogram = audiogram.RemoveEstimatedPoints();

                // If the audiogram is still valid for the new formula, nothing further happens.
                if (!audiogram.IsValid(e.NewFittingFormula))
                {
                    // Switching away from a non-DSL formula that the audiogram did satisfy raises
                    // an invalid-audiogram alert. It is posted through the dispatcher, so it shows
                    // after this event handler returns.
                    if (e.PreviousFittingFormula != FittingFormulaName.Dslio5Rule
                        && audiogram.IsValid(e.PreviousFittingFormula))
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(
                        () =>
                        {
                            AppController.Instance.GeneralDialogService.AlertToInvalidAudiogram();
                        });
                    }
                    else if (e.PreviousFittingFormula == FittingFormulaName.Dslio5Rule
                        && e.NewFittingFormula != FittingFormulaName.Dslio5Rule)
                    {
                        var officeSystemAudiogram =
                            AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(e.Side);
                        // Only the side that changed gets the new formula, and the other side gets
                        // Undefined. For example, for Side.Left with new formula F, the right
                        // argument is Undefined and the left argument is F.
                        AudiogramManager.Instance.AddEstimatedAudiogramData(e.Side.ToFittingSide(), officeSystemAudiogram, officeSystemAudiogram,
                            e.Side == Side.Right ? e.NewFittingFormula : FittingFormulaName.Undefined,
                            e.Side == Side.Left ? e.NewFittingFormula : FittingFormulaName.Undefined);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook; a subclass overrides it to refresh graphs for the given view.
        /// </summary>
        public virtual void UpdateGraphDisplay(IFittingView currentFittingView)
        {
        }

        /// <summary>
        /// Gets instruments with pending changes to write. (Never returns null, but could be empty)
        /// </summary>
        public IEnumerable<IFittingInstrument> GetInstrumentsWithPendingChangesToWrite()
        {
            // Only instruments whose source is Changeable count. The Where is lazy, so the pending
            // flags are read again each time the result is enumerated. A null model yields two
            // nulls, which are filtered out.
            return
                new[] {Model?.LeftFittingInstrument, Model?.RightFittingInstrument}
                    .Where(fi =>
                        fi != null && fi.Source == FittingInstrumentSource.Changeable
                        && fi.SideCommServices.GetInterface<ISideConnectionStatusServices>().HasPendingChangesToWrite);
        }

        /// <summary>
        /// Runs save prompts for instruments disconnected during a fitting session.
        /// </summary>
        internal void RunSavePromptsForDisconnectedInstruments()
        {
            // The prompt runs only when some instrument still has a pending write; otherwise no
            // flag is set and no dialog opens.
            if (GetInstrumentsWithPendingChangesToWrite().Any())
            {
                // The flag is set before the prompt, so the pending-changes handler can report
                // success once the writes finish after reconnection.
                _WaitingToShowSuccessfulSaveMessage = true;
                AppController.Instance.GeneralDialogService.PromptToReconnectAidsToSave();
            }
        }

        /// <summary>
        /// Runs whenever any instrument's pending-write state changes. The notice appears only when
        /// the flag is set and no pending writes remain. For example, with two pending sides, the
        /// first save shows nothing and the second save shows the notice.
        /// </summary>
        private void FittingController_HasPendingChangesToWriteChanged(object sender, EventArgs e)
        {
            if (!GetInstrumentsWithPendingChangesToWrite().Any() && _WaitingToShowSuccessfulSaveMessage)
            {
                // The flag is cleared before notifying, so later changes do not show the notice
                // again.
                _WaitingToShowSuccessfulSaveMessage = false;
                AppController.Instance.GeneralDialogService.NotifyThatSaveSucceededAfterReconnect();
            }
        }

        #endregion Methods
    }
}
