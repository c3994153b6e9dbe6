#nullable enable
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Application.MVC;
using PRINOZO.App.HearingAid;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;
using ProFit.OfficeSystem;
using static ProFit.DataTracking.TrackData;
using System.Linq;

namespace ProFit.Application.Main.Commands
{
    #region Using Directives

    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using ProFit.Application.FittingLogicCore;

    #endregion

    /// <summary>
    /// Subclass this for any commands that are used to launch instruments into the fitting application.
    /// </summary>
    internal abstract class LaunchFittingCommandBase : HearingAidsCommandBase
    {
        #region Constructors

        /// <summary>
        /// Every command built on this base is also blocked while the ShowMenu category is active,
        /// in addition to the categories the base sets up.
        /// </summary>
        protected LaunchFittingCommandBase(UIActionCategory uiActionCategory, bool supportedOutsideLiveFitting, bool supportedInsideLiveFitting)
            : base(uiActionCategory, supportedOutsideLiveFitting, supportedInsideLiveFitting)
        { AddBlockingCategory(UIActionCategory.ShowMenu); }

        /// <summary>
        /// Shorthand for commands in the LiveFitting category; the two flags choose whether the
        /// command applies outside and inside a live fitting.
        /// </summary>
        protected LaunchFittingCommandBase(bool supportsSelectedAids, bool supportsFittingAids)
            : this(UIActionCategory.LiveFitting, supportsSelectedAids, supportsFittingAids)
        { }

        #endregion

        #region Overrides

        /// <summary>
        /// Outside a live fitting the command is offered only when a programmer is present and at
        /// least one detected aid is selected; a null programmer or null selection hides it.
        /// </summary>
        protected override bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation? programmer, IReadOnlyPair<IDetectedAid>? selectedAids)
        {
            if (programmer == null)
            { return false; }
            else
            {
                if (selectedAids == null)
                { return false; }
                return selectedAids.Any();
            }
        }

        /// <summary>
        /// Same rule as availability: executing needs a programmer and a non-empty selection, and
        /// the parameter is ignored.
        /// </summary>
        protected override bool CanExecuteOutsideLiveFitting(IProgrammerInformation? programmer, IReadOnlyPair<IDetectedAid>? selectedAids, object parameter)
        {
            if (programmer == null)
            { return false; }
            else
            {
                if (selectedAids == null)
                { return false; }
                return selectedAids.Any();
            }
        }
        #endregion

        #region Protected Methods

        #region Methods: Transmitter

        /// <summary>
        /// Based on hearing aid type and app config settings, determines if a single selected aid is compatible with 
        /// the fitting app, effectively checks that the given selected detected aid is a transmitter and that the
        /// transmitter fitting feature is enabled in app config settings.
        /// </summary>
        /// <param name="selectedAids">hearing aids to check</param>
        /// <returns><c>true</c> if the hearing aids are not a single transmitter else <c>true</c> if the feature is enabled</returns>
        protected bool IsSingleSelectedAidAllowedInFitting(IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Only a one-sided selection is restricted; a binaural pair passes no matter what it
            // contains.
            if (selectedAids.SupportedSide != FittingSide.Binaural)
            {
                // A lone remote transmitter may be fitted only when the
                // EnableMonauralTransmitterFitting setting is true; any other single aid always
                // passes.
                return !selectedAids.Any(aid => aid.CrosType == CrosDeviceType.RemoteTransmitter) ||
                    AppConfigSettings.GetAppSettingBool("EnableMonauralTransmitterFitting") == true;
            }
            else
            {
                return true;
            }
        }
        #endregion Methods: Transmitter

        #region Methods: Battery

        /// <summary>
        /// Based on the supplied selectedAids, checks the battery state for rechargable hearing aids to determine if
        /// any of the rechargable hearing aids have a low battery.  This is done for hearing aids connected wirelessly.
        /// </summary>
        /// <param name="selectedAids">selected detected hearing aids</param>
        /// <returns><c>true</c> if any hearing aid is rechargable and has a low battery.</returns>
        protected bool IsAnySelectedAidWirelessWithLowBattery(IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Wired aids and non-rechargeable aids never count, so a wired aid with a low battery
            // still returns false.
            return selectedAids.Any(aid => 
                aid.IsWiredConnection == false && 
                aid.IsRechargeable == true && 
                aid.BatteryState.BatteryState == ProFit.Application.GlobalViews.Toast.BatteryState.Low
            );
        }

        /// <summary>
        /// For all selected connected rechargable hearing aids, determines if any have a low battery
        /// and tracks with usage tracking.
        /// </summary>
        /// <param name="selectedAids">selected detected hearing aids</param>
        protected void TrackSelectedRechargablesHaveLowBattery(IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Tracking runs only when a wireless rechargeable aid is selected; it records true or
            // false for low battery, so a selection with none of these records nothing.
            if (selectedAids.Any(aid => aid.IsWiredConnection == false && aid.IsRechargeable == true))
            {
                ProFit.DataTracking.TrackData.TrackLowBatteryForRechargeables(IsAnySelectedAidWirelessWithLowBattery(selectedAids));
            }
        }
        #endregion Methods: Battery

        #region Methods: Fitting Compatibility

        /// <summary>
        /// One-sided selections need no pair check and return true. A failed check has already
        /// shown its dialog to the user, so callers only need to stop the launch.
        /// </summary>
        protected bool CheckBinauralCompatibility(IReadOnlyPair<IDetectedAid> selectedAids)
        {
            if (selectedAids.SupportedSide != FittingSide.Binaural)
            { return true; }

            BinauralCompatibilityResult result = selectedAids.Left.CheckBinauralCompatibility(selectedAids.Right);

            if (result != BinauralCompatibilityResult.Ok)
            {
                // Show a dialog with a message box indicating that these two aids can not be fitted binaurally.
                DetectedDevicesViewModelBase.ShowCompatibilityFailureDialog(result, selectedAids);

                // Return false so the launching fails.
                return false;
            }
            return true;

        }

        /// <summary>
        /// Checks for bad addresses.  The bad address causes a double selection for the patient id field.
        /// To workaround this bad addressing is for pairs of hearing aids only.
        /// </summary>
        /// <param name="selectedAids">hearing aids to check for the bad node address</param>
        /// <returns><c>true</c> when any has the bad address and <c>false</c> otherwise</returns>
        protected bool CheckForBadNodeAddresses(IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // GetTrueSide reports which sides match the predicate, here an address of None. Every
            // case except Neither shows a side-specific message and then returns true.
            switch (selectedAids.GetTrueSide(aid => aid.DeviceConnectionAddress == DeviceAddress.None))
            {
                case FittingSide.Binaural:
                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AlertMessageUnableToFitToAid));
                    break;
                // Right Hearing Aid has a bad Address.
                case FittingSide.Right:
                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SR01_MSG01_30_UnableToFitRightAid));
                    break;
                // Left Hearing Aid has a bad Address.                       
                case FittingSide.Left:
                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SR01_MSG01_31_UnableToFitLeftAid));
                    break;
                // None of the Devices have a bad Address.
                case FittingSide.None:
                    // The only path that returns false; any unexpected side value falls through to
                    // true, which blocks the launch.
                    return false;
            }

            return true;
        }
        #endregion Methods: Fitting Compatiblity

        #region Methods: Pairing

        protected bool CheckCanPerformInitialPairingIfNecessary(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            // Applies only to a ZenvaTec programmer with both sides selected; every other
            // combination passes.
            if (programmer is ZenvaTecProgrammerInformation &&
                selectedAids.SupportedSide == FittingSide.Binaural)
            {
                bool firmwareIsOldPair =
                    selectedAids.All(aid => aid.FirmwareInformation.FirmwareVersion.FirmwarePlatform < PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatform.OldPair);
                bool aidsIncludeRemoteControl = selectedAids.Any(aid => aid.CrosType == CrosDeviceType.RemoteTransmitter);
                bool aidsAreUnpaired = selectedAids.All(aid => aid.PairId == null);
                // Two aids with different pair ids, including one paired and one unpaired, count
                // as a mismatch.
                bool pairingDoesntMatchSelection = selectedAids[FittingSide.Right].PairId != selectedAids[FittingSide.Left].PairId;

                // Blocks only when both aids have firmware older than OldPair, neither is a remote
                // transmitter, and the aids are unpaired or paired differently.
                if (firmwareIsOldPair && !aidsIncludeRemoteControl && (aidsAreUnpaired || pairingDoesntMatchSelection))
                {
                    SimpleCustomWpfMessageBox.Show(
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CS_Toast_Cannot_Resume_Unpaired_Title),
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CS_Toast_Cannot_Resume_Unpaired_Body),
                        MessageBoxButtons.Ok,
                        CustomMessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }
        #endregion Methods: Pairing

        /// <summary>
        /// Builds startFittingAids on every path that returns normally. The return value is the
        /// fitting type to launch; it becomes Monaural when the user resets one side in the
        /// name-conflict prompt.
        /// </summary>
        protected FittingType InitializeStartFittingAidsAndCheckForPatientNameConflict(FittingType fittingType, IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, out IPair<IStartFittingAid> startFittingAids)
        {
            // Offline mode skips the name-conflict prompt and keeps the requested fitting type.
            if (OfficeSystemRoot.Instance.IsInOfflineMode)
            {
                // If we are launching a wired fitting, prompt (if need be) for the patient information to store
                // in the wireless stimulus (for the persistent session's purposes).
                if (selectedAids.Any(aid => aid is WiredDetectedAidViewModel))
                {
                    // Sides with no patient name become null; the cast assumes every selected aid
                    // that has a name is a WiredDetectedAidViewModel.
                    IPair<ProFit.OfficeSystem.OfficeSystem.OfflinePatient> prevalidatedWiredPatients = selectedAids.Convert(detectedAid =>
                    {
                        if (detectedAid != null && detectedAid.HasPatientName)
                        {
                            return new ProFit.OfficeSystem.OfficeSystem.OfflinePatient(
                                detectedAid.PatientName,
                                (detectedAid as WiredDetectedAidViewModel).PatientAgeGroup,
                                default(OfficeSystemClientGender));
                        }
                        return null;
                    });

                    OfficeSystemRoot.Instance.PromptForOfflinePatientIfNecessary(prevalidatedWiredPatients,
                        OfficeSystemRoot.Instance.CurrentClient.FullName.ToValidPatientName());
                }

                startFittingAids = selectedAids.Convert(x => x.ToStartFittingAid());
                return fittingType;
            }
            else
            {
                // Only prompt the user if they are able to accept the patient name (DataCollection, TMT, etc).
                FittingSide sideToReset = FittingSide.None;
                // The VA audience is never prompted, so sideToReset stays None and the fitting
                // type is unchanged.
                if (TranslationContext.CurrentTargetAudience != "VA")
                {
                    bool isExplorer = !(programmer is ZenvaTecProgrammerInformation) &&
                                       selectedAids.Any(aid => aid.MarketedHearingAidConfiguration.ProductType != ProductType.ComfortPlus);
                    sideToReset = AppController.Instance.GeneralDialogService.PromptForPatientNameConflictAndGetSideToReset(
                        ((ICommunicationsUI)AppController.Instance.CommunicationsController.CurrentView).TargetPatientNameForHearingAidsUntruncated,
                        ((ICommunicationsUI)AppController.Instance.CommunicationsController.CurrentView).TargetPatientNameForHearingAids,
                        selectedAids.Convert(aid => aid.PatientName), isExplorer);

                    // The prompt's Cancel gives default(FittingSide) (None is "no conflict" or No). The
                    // CancelException stops the launch before any start aids are built.
                    if (sideToReset == default(FittingSide))
                    {
                        throw new CancelException();
                    }
                }

                startFittingAids = selectedAids.Convert(x => x.ToStartFittingAid());

                // When a side is reset, only the sides included in sideToReset start out selected,
                // and the launch is downgraded to Monaural.
                if (sideToReset != FittingSide.None)
                {
                    foreach (FittingSide side in startFittingAids.SupportedSide.GetSingleSideIterator())
                    {
                        startFittingAids[side].InitiallySelectedInFitting = sideToReset.IsSideIncluded(side);
                    }
                    return FittingType.Monaural;
                }
                return fittingType;
            }
        }


        /// <summary>
        /// Use after any pre-launch checks have been completed to initiate the session's launch.
        /// </summary>
        /// <param name="fittingType"></param>
        /// <param name="startFittingAids"></param>
        /// <param name="selectedSession">The selected session; set to <c>null</c> for corrupted aid management or pre-launch fitting</param>
        protected void StartNewFitting(FittingType fittingType, IPair<IStartFittingAid> startFittingAids, IOfficeSystemFittingSession? selectedSession = null)
        {
            if (FittingLogicCore.BirthDateManager.IsPediatric())
            {
                var pedGroup = FittingLogicCore.BirthDateManager.OfficeSystemPediatricGroup;
                BasicLogManager.GetLogger(nameof(LaunchFittingCommandBase)).Info($"Patient is Pediatric:  {pedGroup}".MakeSummaryString());
            }

            // Monaural launches skip the toast and discovery tracking, which also covers launches
            // downgraded by the name-conflict prompt.
            if (fittingType != FittingType.Monaural)
            {
                ToastActionTaken(fittingType.ToActionString());
                TrackToastDiscoveredDevices(CommunicationsViewModel.NumberOfDetectedInstruments);
                TrackToastDiscoveredLegacyDevices(CommunicationsViewModel.NumberOfDetectedLegacyInstruments);
                TrackToastDisplayedProgrammerCount(CommunicationsViewModel.VisibleProgrammerCount);
            }

            // Stored before the UI starts, because StartContinuationFitting later reads
            // LaunchedLiveFittingType.Value from here.
            CommunicationsViewModel.LaunchedLiveFittingType = fittingType;

            CommunicationsViewModel.CommunicationsUI.StartNewFitting(fittingType, startFittingAids, selectedSession);
        }


        /// <summary>
        /// Use after any pre-launch checks or prompts have been completed to initiate the session's continuation.
        /// </summary>
        /// <param name="supportedInstruments">devices that are being launched</param>
        /// <param name="fittingType">opened fitting's fitting type</param>
        /// <param name="savePromptMessage">optional message to be passed to save prompt</param>
        protected void StartContinuationFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments, FittingType fittingType, string? savePromptMessage = null)
        {
            // The current session is saved inside its exit context before the continuation start
            // aids are created. Cancelling because of a paused tinnitus stimulus throws before the
            // save.
            using (AppController.Instance.InitializeSessionExitContext(false, true, true, null, savePromptMessage, true))
            {
                if (AppController.Instance.ShouldCancelExitDueToPausedTinnitusStimulus(savePromptMessage))
                {
                    throw new CancelException();
                }
                AppController.Instance.SaveOnExitingSession();
            }
            IPair<IStartFittingAid> startFittingAids = AppController.Instance.SessionController.FittingController.Model.CreateStartFittingAidsForContinuationFitting();

            // LaunchedLiveFittingType must already have been set by an earlier StartNewFitting; a
            // null value throws here.
            CommunicationsViewModel.CommunicationsUI.StartContinuationFitting(CommunicationsViewModel.LaunchedLiveFittingType.Value, fittingType, startFittingAids);
        }
        #endregion Protected Methods
    }
}
