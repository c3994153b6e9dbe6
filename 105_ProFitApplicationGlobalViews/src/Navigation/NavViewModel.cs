/*
 * Backs the navigation shell of the fitting application. The constructor turns injected commands
 * into button view models, keeps the fitting menu buttons apart from the dedicated ones, and
 * groups menu buttons into workflows. NavigationController.ViewChanged drives the session state:
 * entering fitting sets SessionController, picks a workflow from the fitting progress and may open
 * its top item, and exiting fitting clears both. While a controller is set, alert and
 * session-notes events start a DispatcherTimer whose tick rebuilds Warnings from GetWarnings and
 * flags new ones. Office-system events keep the patient name and initials current, and
 * ResolveCommand maps enum-based URIs to navigation commands.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingFormula;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Framework.WaveForm;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Navigation;

/// <summary>
/// As IUriCommandResolver it answers ResolveCommand with fitting view commands taken from
/// ViewNavigationCommands, or with new fitting-type commands.
/// </summary>
public class NavViewModel : PropertyChangedViewModel, IUriCommandResolver
{
    /// <summary>
    /// Each entry maps a fitting progress to a workflow, its ordered views and its header. The
    /// order of the views sets item priority, and NavigateToWorkflow opens the first available one.
    /// A view that no FittingMenuButton answers is left out of its workflow by the constructor.
    /// Names and the feature flag are read once, when the type is initialized.
    /// </summary>
    private static readonly (FittingProgress FittingProgress, WorkflowId WorkflowId, FittingViewId[] FittingViewIds, string Name)[] _workflowDefinitions =
    [
        (FittingProgress.Profile, WorkflowId.Preparation, [FittingViewId.StartFitting, FittingViewId.ProductSelection, FittingViewId.Surveys, FittingViewId.Connect], UITranslator.GetString(ProFitStringKeys.NavMenuHeader_Preparation)),
        (FittingProgress.Disconnected, WorkflowId.Fitting, [FittingViewId.OutputSettings, FittingViewId.DataLogging, UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.FittingLinks) ? FittingViewId.FittingLinks : FittingViewId.FineTuning, FittingViewId.NoticeBoard, FittingViewId.Surveys, FittingViewId.FittingRules], UITranslator.GetString(ProFitStringKeys.NavMenuHeader_Fitting)),
        (FittingProgress.Connected, WorkflowId.Followup, [FittingViewId.RealEarVerification, FittingViewId.FittingLinks, FittingViewId.NoticeBoard, FittingViewId.Surveys, FittingViewId.FittingRules], UITranslator.GetString(ProFitStringKeys.NavMenuHeader_Follow_Up)),
    ];

    /// <summary>
    /// Statement order matters here. The four top toolbar buttons must exist before their inner
    /// commands are copied into ViewNavigationCommands, and FittingMenuButtons must be filled
    /// before the workflow loop, which only keeps views that have a menu button. The constructor
    /// throws InvalidOperationException if fittingNavigationCommands holds no FittingSummary,
    /// Troubleshooting or SessionNotesQuickEntry command, because each is looked up with First.
    /// </summary>
    public NavViewModel(CommunicationsViewModel commViewModel, FittingFormulaViewModelBase fittingFormulaToolbarViewModel, IViewNavigationButtonCommand navigateToConnectCommand, IViewNavigationButtonCommand navigateToRetrieveSessionCommand, IViewNavigationButtonCommand navigateToProductSimulatorCommand, IViewNavigationButtonCommand navigateToHearingLossSimulatorCommand, IButtonCommand navigateToLatestNewsCommand, IButtonCommand navigateToResourcesCommand, IButtonCommand navigateToOrderProductsCommand, IButtonCommand navigateToServiceRequestCommand, IButtonCommand navigateToTeleHearPortalCommand, List<IFittingViewNavigationButtonCommand> fittingNavigationCommands, IViewNavigationButtonCommand navigateToUserControlsPowerOnDisplayCommand, IViewNavigationButtonCommand editSimulationCommand, IButtonCommand applySettingsCommand, IButtonCommand openAudiogramCommand, IButtonCommand openSessionCommand, IButtonCommand undoCommand, IButtonCommand openScifModeCommand, IButtonCommand navigateToAudiologyOnDemandCommand, IButtonCommand navigateToReportAProblemCommand, IButtonCommand openDeviceAccessSettingsCommand, IButtonCommand updateFirmwareCommand)
    {
        // Subscribes to application-wide singletons, so view changes and patient events reach this
        // instance from the moment it is built.
        NavigationController.Instance.ViewChanged += ViewChanged;
        OfficeSystemRoot.Instance.PatientChanged += OfficeSystem_PatientChanged;
        OfficeSystemRoot.Instance.PatientUpdated += OfficeSystem_PatientChanged;
        // Runs the handler once with null arguments, which it ignores, so PatientName and
        // PatientInitials reflect the current client before any patient event fires.
        OfficeSystem_PatientChanged(null, null);

        _hiddenUserPreferences = new HiddenUserPreferencesFacade();
        // The IsMenuPinned getter reads the preference directly, so the change notification comes
        // from this preference event and not from the setter.
        _hiddenUserPreferences.PinNavMenuChanged += (_, _) => OnPropertyChanged(nameof(IsMenuPinned));

        CommunicationsViewModel = commViewModel;
        FittingFormulaViewModel = fittingFormulaToolbarViewModel;

        this.TopToolbarNavButtons.Add(this.CreateCommandButtonViewModel(navigateToConnectCommand, "NavMenuItem_Connect"));
        this.TopToolbarNavButtons.Add(this.CreateCommandButtonViewModel(navigateToRetrieveSessionCommand, "NavMenuItem_Retrieve Session"));
        this.TopToolbarNavButtons.Add(this.CreateCommandButtonViewModel(navigateToProductSimulatorCommand, "NavMenuItem_Product Simulator"));
        this.TopToolbarNavButtons.Add(this.CreateCommandButtonViewModel(navigateToHearingLossSimulatorCommand, "NavMenuItem_Hearing Loss Simulator"));

        // ViewNavigationCommands is the lookup used by ActiveViewName and GetNavigationCommand. It
        // holds the inner commands, not the button view models.
        ViewNavigationCommands.AddRange(this.TopToolbarNavButtons.Select(b => b.InnerCommand));

        TeleHearButton = this.CreateCommandButtonViewModel(navigateToTeleHearPortalCommand, "NavButton_TeleHear Portal");
        this.TopToolbarLinkButtons.Add(this.CreateCommandButtonViewModel(navigateToLatestNewsCommand, "NavButton_Latest News"));
        this.TopToolbarLinkButtons.Add(this.CreateCommandButtonViewModel(navigateToResourcesCommand, "NavButton_Resources"));
        this.TopToolbarLinkButtons.Add(this.CreateCommandButtonViewModel(navigateToOrderProductsCommand, "NavButton_Order Products"));
        this.TopToolbarLinkButtons.Add(this.CreateCommandButtonViewModel(navigateToServiceRequestCommand, "NavButton_Service Request"));
        // The same TeleHearButton instance is exposed on its own and also as the last link button.
        this.TopToolbarLinkButtons.Add(TeleHearButton);

        foreach (var command in fittingNavigationCommands)
        {
            ViewNavigationCommands.Add(command);
            // These three views are still registered in ViewNavigationCommands, so they can report
            // an active view and be resolved by id. They stay out of the menu because they get
            // dedicated buttons further down.
            if (command.ViewId != FittingViewId.FittingSummary &&
                command.ViewId != FittingViewId.Troubleshooting &&
                command.ViewId != FittingViewId.SessionNotesQuickEntry)
            {
                // The automation id comes from the view id, so it changes if the enum member is
                // renamed.
                this.FittingMenuButtons.Add(this.CreateCommandButtonViewModel(command, command.ViewId.ToAutomationId()));
            }
        }

        // The power-on display command is registered only so ActiveViewName and lookups can see
        // it. It gets no button.
        ViewNavigationCommands.Add(navigateToUserControlsPowerOnDisplayCommand);

        EditSimulationButton = this.CreateCommandButtonViewModel(editSimulationCommand, "NavMenuItem_Return To Product Simulator");
        ApplySettingsCommand = applySettingsCommand;
        AudiogramButton = this.CreateCommandButtonViewModel(openAudiogramCommand, "NavButton_Audiogram");
        // The tracking call runs before the wrapped command executes. The caption and tooltip are
        // fixed translated strings taken at construction time.
        PastSessionButton = this.CreateCommandButtonViewModel(openSessionCommand, "NavButton_Past Session", UITranslator.GetString(ProFitStringKeys.ToolbarButton_OpenSessionCaption), UITranslator.GetString(ProFitStringKeys.ToolbarButton_OpenSessionTooltip), () => TrackData.ToolbarItemClicked("Open Session"));
        // The button is available only during a fitting session whose model allows SCIF. It can
        // execute only when the wrapped command can and the FittingScif feature is supported. The
        // final true shows the caption as the tooltip.
        ScifModeButton = this.CreateCommandButtonViewModel(openScifModeCommand, "NavRailButton_ScifMode", UITranslator.GetString(ProFitStringKeys.ToolbarButton_AudioGramCaption), null, null, () => AppController.Instance.IsInFittingSession && AppController.Instance.SessionController.FittingController.Model.IsScifAllowed, obj => openScifModeCommand.CanExecute(obj) && UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.FittingScif), true);
        UndoButton = this.CreateCommandButtonViewModel(undoCommand, "NavRailButton_Undo", null, null, () => TrackData.ToolbarItemClicked("Undo (Single)"));
        AodButton = this.CreateCommandButtonViewModel(navigateToAudiologyOnDemandCommand, "NavRailButton_Audiology On Demand", UITranslator.GetString(ProFitStringKeys.ToolbarButton_Audiology_On_Demand), null, () => TrackData.ToolbarItemClicked("Audiology On Demand"));

        var troubleshootingCommand = fittingNavigationCommands.First(c => c.ViewId == FittingViewId.Troubleshooting);
        // With showCaptionAsToolTip and no explicit tooltip, the tooltip is read from
        // command.Caption each time it is asked for.
        TroubleshootingButton = this.CreateCommandButtonViewModel(troubleshootingCommand, troubleshootingCommand.ViewId.ToAutomationId(), showCaptionAsToolTip: true);

        ReportAProblemButton = this.CreateCommandButtonViewModel(navigateToReportAProblemCommand, "NavRailButton_Report A Problem", null, null, () => TrackData.ToolbarItemClicked("Report a Problem"));

        var fittingSummaryCommand = fittingNavigationCommands.First(c => c.ViewId == FittingViewId.FittingSummary);
        FittingSummaryButton = this.CreateCommandButtonViewModel(fittingSummaryCommand, fittingSummaryCommand.ViewId.ToAutomationId(), showCaptionAsToolTip: true);

        var sessionNotesCommand = fittingNavigationCommands.First(c => c.ViewId == FittingViewId.SessionNotesQuickEntry);
        SessionNotesButton = this.CreateCommandButtonViewModel(sessionNotesCommand, sessionNotesCommand.ViewId.ToAutomationId(), showCaptionAsToolTip: true);

        // Reuses the connect command behind the first top toolbar button, under a different
        // automation id and with a translated tooltip.
        EndSessionButton = this.CreateCommandButtonViewModel(navigateToConnectCommand, "NavMenuItem_End Session", null, UITranslator.GetString(ProFitStringKeys.Banner_Instrument_Icon_EndSessionTooltip));

        UpdateFirmwareCommand = updateFirmwareCommand;
        // Wraps the command only to give it the device-access-settings header as its caption.
        OpenDeviceAccessSettingsCommand = new WrappedButtonCommand<IButtonCommand>(openDeviceAccessSettingsCommand, UITranslator.GetString(ProFitStringKeys.FittingRules_DeviceAccessSettings_HeaderText));

        // Builds one Workflow per definition, in definition order. For example, if no menu button
        // answers Connect, the Preparation workflow gets StartFitting, ProductSelection and
        // Surveys, in that order. The FineTuning/FittingLinks choice in the Fitting row was made
        // when the static table was initialized.
        foreach (var definition in _workflowDefinitions)
        {
            var workflow = new Workflow { Id = definition.WorkflowId, Name = definition.Name };
            foreach (var viewId in definition.FittingViewIds.Where(id => this.FittingMenuButtons.Any(b => b.InnerCommand.ViewId == id)))
            {
                // Views with no menu button (another version's, and FittingSummary, Troubleshooting
                // and SessionNotesQuickEntry, which are kept out of the menu) are skipped above.
                workflow.AddItem(this.FittingMenuButtons.First(b => b.InnerCommand.ViewId == viewId));
            }
            Workflows.Add(workflow);
        }
    }

    /// <summary>
    /// Handles every view change from NavigationController. The fitting branches manage the session
    /// and workflow, and ActiveViewName is re-announced in all cases.
    /// </summary>
    private void ViewChanged(object sender, ViewChangedEventArgs e)
    {
        if (e.IsEnteringFitting)
        {
            // Assigning through the property moves the event subscriptions to the current
            // controller and resets Warnings and the timer interval.
            this.SessionController = AppController.Instance.SessionController;

            // Maps the model's FittingProgress to a workflow; for example, Connected selects
            // Followup. First throws if the progress is none of Profile, Disconnected or
            // Connected. The progress is read before UpdateFittingProgress runs below.
            var workflowDefinition = _workflowDefinitions.First(w => w.FittingProgress == this.SessionController.FittingController.Model.FittingProgress);
            // Uses SetWorkflow rather than the Workflow setter so that choosing the workflow does
            // not navigate. Navigation happens only in the fitting-view branch below.
            this.SetWorkflow(this.Workflows.First(w => w.Id == workflowDefinition.WorkflowId));

            if (e.NewView.IsViewType(FittingViewType.Fitting))
            {
                // If we are entering fitting, it is always through a forward navigation (e.g. GoNextView), though
                // the initial navigation might have been from a NavigateToFitting().  Accordingly, we need to call
                // UpdateFittingProgress() to make sure we reach the highest-rank fitting view that should be accessible.
                this.SessionController.FittingController.Model.UpdateFittingProgress();

                // Uses the field just set by SetWorkflow. The navigation itself is queued on the
                // dispatcher, so it runs after this handler and the view change finish.
                this.NavigateToWorkflow(this._workflow);
            }
        }
        else if (e.IsExitingFitting)
        {
            // Clearing the controller unsubscribes all session and alert events and empties
            // Warnings.
            this.SessionController = null;
            // Goes through the setter; SetWorkflow returns true, but with a null workflow no
            // navigation is attempted.
            this.Workflow = null;
        }

        // ActiveViewName is computed from IsActiveView on the commands, so it is re-announced
        // after each view change.
        this.OnPropertyChanged(nameof(ActiveViewName));
    }

    /// <summary>
    /// A session type change counts the session as unsaved again until the next save updates
    /// HasInitialSaveOccurred.
    /// </summary>
    private void SessionController_FittingSessionTypeChanged(object sender, EventArgs e)
    {
        HasInitialSaveOccurred = false;
        this.OnPropertyChanged(nameof(ActiveSessionType));
        this.OnPropertyChanged(nameof(IsInFitting));
    }

    private void OnSessionSaved(object sender, EventArgs e)
    {
        // Ignores Saved events raised by any controller other than the current one.
        if (sender != _sessionController) return;

        // A null sender equals a null controller and passes the first check, so this check is what
        // stops work when no controller is set.
        if (_sessionController == null) return;

        UpdateOfficeSystemFittingViewModel();
    }

    /// <summary>
    /// HasInitialSaveOccurred is true only when the session exists and is no longer new. Only then
    /// is the session reloaded from the library through its first item.
    /// </summary>
    private void UpdateOfficeSystemFittingViewModel()
    {
        var fittingSession = _sessionController?.OfficeSystemFittingSession;
        HasInitialSaveOccurred = fittingSession is {IsNew: false};
        try
        {
            if (HasInitialSaveOccurred)
            {
                // If the session has no items, First throws and the catch below handles it. If
                // GetSession returns null, no view model is built.
                fittingSession = OfficeSystemLibrary.Instance.GetSession(fittingSession.Items.First(), true);
            }
        }
        catch (Exception e)
        {
            // On any failure fittingSession keeps the unreloaded session, so the view model is
            // still built from it.
            BasicLogManager.GetLogger(GetType()).Error("Unexpected error updating OS fitting view model; exception eaten.", e);
        }
        // A null session, as when no controller is set, clears the view model.
        OfficeSystemFittingViewModel = fittingSession == null ? null : new FittingSessionViewModel(fittingSession);
    }

    private void OfficeSystem_PatientChanged(object sender, EventArgs e)
    {
        // Both parts are read through null-conditional access, so a missing current client falls
        // through to the unknown-patient strings.
        var firstName = OfficeSystemManager.CurrentRoot.CurrentClient?.FirstName;
        var lastName = OfficeSystemManager.CurrentRoot.CurrentClient?.LastName;

        // Whitespace-only names count as missing. For example, first "ann" and last "lee" give
        // "ann lee" and "AL", while only "lee" gives "lee" and "L".
        if (!string.IsNullOrWhiteSpace(firstName))
        {
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                this.PatientName = FormattableString.Invariant($"{firstName} {lastName}");

                // The initial is the first character of the name upper-cased in the current
                // culture.
                var firstInitial = firstName.ToUpper(CultureInfo.CurrentCulture)[0];
                var lastInitial = lastName.ToUpper(CultureInfo.CurrentCulture)[0];
                this.PatientInitials = FormattableString.Invariant($"{firstInitial}{lastInitial}");
            }
            else
            {
                this.PatientName = firstName;
                this.PatientInitials = firstName.ToUpper(CultureInfo.CurrentCulture)[0].ToString();
            }
        }
        else if (!string.IsNullOrWhiteSpace(lastName))
        {
            this.PatientName = lastName;
            this.PatientInitials = lastName.ToUpper(CultureInfo.CurrentCulture)[0].ToString();
        }
        else
        {
            this.PatientName = UITranslator.GetString(ProFitStringKeys.UnknownPatientName);
            this.PatientInitials = UITranslator.GetString(ProFitStringKeys.UnknownPatientInitials);
        }
    }

    public string ActiveViewName => this.ViewNavigationCommands.FirstOrDefault(c => c.IsActiveView)?.Caption;

    /// <summary>
    /// Set to true by the warning tick when new warnings appear. The tick clears it only when the
    /// list is empty, and it is public for outside code to reset.
    /// </summary>
    public bool HasNewWarnings
    {
        get => _hasNewWarnings;
        set => this.SetProperty(ref _hasNewWarnings, value, nameof(HasNewWarnings));
    }

    public WarningsViewModel Warnings
    {
        get => _warnings;
        private set => this.SetProperty(ref _warnings, value, nameof(Warnings));
    }

    /// <summary>
    /// Event bursts are coalesced: the event only starts the timer, and the tick does the work once
    /// and then stops it.
    /// </summary>
    private void AlertStateChanged(object sender, EventArgs e)
    {
        _warningTimer.Start();
    }

    /// <summary>
    /// Rebuilds Warnings and compares them with the previous set to decide whether anything is new.
    /// Removals alone never raise HasNewWarnings, and while some warnings remain, the flag keeps
    /// its last value.
    /// </summary>
    private void WarningTimer_Tick(object sender, EventArgs e)
    {
        try
        {
            // Two warnings with the same header, content and side texts produce the same key and
            // count as the same warning.
            string GetWarningString(WarningBase warning) => $"{warning.Header}|{warning.Content}|{string.Join(",", (warning.SideSpecificWarnings ?? Enumerable.Empty<WarningSideItem>()).Select(sw => $"{sw.Side}|{sw.Text}").ToArray())}";

            var oldVM = this.Warnings;
            // GetWarnings is an iterator, so its alert-watch calls and the feedback tracking run
            // only when this sequence is enumerated.
            var newWarnings = this.GetWarnings() ?? Enumerable.Empty<WarningBase>();
            this.Warnings = new WarningsViewModel(newWarnings);

            // With no previous view model, any warning is new. Otherwise a warning is new only if
            // its key is missing from the old set; for example, old {A} and new {A, B} gives true,
            // while new {A} alone gives false.
            var newAlerts = (oldVM == null && Warnings.WarningsList.Any()) || (oldVM != null && Warnings.WarningsList.Select(GetWarningString).Except(oldVM.WarningsList.Select(GetWarningString)).Any());

            if (newAlerts)
            {
                HasNewWarnings = true;
            }
            else if (!Warnings.WarningsList.Any())
            {
                HasNewWarnings = false;
            }
        }
        finally
        {
            // The finally block stops the timer and updates the interval even if building warnings
            // throws.
            _warningTimer.Stop();
            // The first tick after a controller change used the 1 s interval set in the
            // SessionController setter, and later ticks use 250 ms.
            if (_isInitialFittingAlert)
            {
                _isInitialFittingAlert = false;
                _warningTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            }
        }
    }

    /// <summary>
    /// Yields warnings in a fixed order, which becomes the list order. The side effect on
    /// TrackFeedbackAlert runs again each time the sequence is enumerated.
    /// </summary>
    public IEnumerable<WarningBase> GetWarnings()
    {
        var fittingModel = this.SessionController?.FittingController?.Model;

        var alertWatch = fittingModel?.FittingDataManager?.InstrumentAlertWatch;

        // alertWatch is derived from fittingModel, so this check stops only when there is no
        // fitting model. With a model but no alert watch, the session-notes check is the only one
        // that can yield.
        if (alertWatch == null && fittingModel == null) yield break;

        // The device read rule warning is checked only while the unrestricted read rule is
        // enabled.
        if (FittingViews.DeviceAccessSettingsViewModel.UnrestrictedReadRuleEnabled())
        {
            var deviceReadRuleInequalityAlertSide = alertWatch?.GetDeviceReadRuleInequalityAlertSide();
            // Skips both a null result and an explicit FittingSide.None.
            if (deviceReadRuleInequalityAlertSide is not null and not FittingSide.None)
            {
                yield return new DeviceReadRuleNotEqualWarning(deviceReadRuleInequalityAlertSide.Value, this);
            }
        }

        var feedbackPotentialInfo = alertWatch?.GetFeedbackPotentialInfo();
        var isFeedbackPotentialAlert = feedbackPotentialInfo != null && feedbackPotentialInfo.Any();
        if (isFeedbackPotentialAlert)
        {
            yield return new FeedbackPotentialWarning(feedbackPotentialInfo, this);
        }
        // Reports whether the feedback alert is showing, including false when there is no info.
        fittingModel?.FittingDataManager?.TrackFeedbackAlert(isFeedbackPotentialAlert);

        var powerOffWarningInfo = alertWatch?.GetPowerOffWarningInfo();
        if (powerOffWarningInfo != null && powerOffWarningInfo.Any())
        {
            yield return new PowerOffWarning(powerOffWarningInfo, this);
        }

        var memoryIntentInfo = alertWatch?.GetPresetWarnings()?.ToList();
        if (memoryIntentInfo?.Count > 0)
        {
            yield return new MemoryIntentWarning(memoryIntentInfo, this);
        }

        var firmwareUpdateInfo = alertWatch?.GetFirmwareUpdateInfo();
        if (firmwareUpdateInfo != null && firmwareUpdateInfo.Any())
        {
            yield return new FirmwareUpdateWarning(firmwareUpdateInfo, this);
        }

        var tinnitusStimulusInfo = alertWatch?.GetTinnitusStimulusInfo();
        if (tinnitusStimulusInfo != null && tinnitusStimulusInfo.Any())
        {
            yield return new TinnitusStimulusWarning(tinnitusStimulusInfo, this);
        }

        var tinnitusUserControlInfo = alertWatch?.GetTinnitusUserControlInfo();
        if (tinnitusUserControlInfo != null && tinnitusUserControlInfo.Any())
        {
            // True when either instrument has a hearing aid that supports cloud features. Null
            // instruments give false.
            var tinnitusProductTagSupportsCloudFeatures = fittingModel?.FittingInstruments?.Either((fi, side) => fi?.VirtualHearingAid?.SupportsCloudFeatures() == true);
            yield return new TinnitusUserControlWarning(tinnitusUserControlInfo, this, tinnitusProductTagSupportsCloudFeatures ?? false);
        }

        var tinnitusEnvironmentTinnitusOff = alertWatch?.GetTinnitusEnvironmentWithTinnitusOff();
        if (tinnitusEnvironmentTinnitusOff != null && tinnitusEnvironmentTinnitusOff.Any())
        {
            yield return new TinnitusOffInTinnitusEnvironmentWarning(tinnitusEnvironmentTinnitusOff, this);
        }

        var tinnitusEnvironmentNotPlayed = alertWatch?.GetTinnitusEnvironmentNotPlayed();
        if (tinnitusEnvironmentNotPlayed != null && tinnitusEnvironmentNotPlayed.Any())
        {
            yield return new TinnitusPausedInTinnitusEnvironmentWarning(tinnitusEnvironmentNotPlayed, this);
        }

        // The out variables need definite values because the conditional call below may not run.
        bool shortcutT2Enabled = false, deeplinkT2Enabled = false;
        var micOffT2Type = T2RemoteControlType.Invalid;
        // The out flags and remote-control type are filled in by the call. They keep their false
        // and Invalid defaults when alertWatch is null, because the call is then skipped entirely.
        var micOffT2Info = alertWatch?.GetMicrophoneOffT2Info(out shortcutT2Enabled, out deeplinkT2Enabled, out micOffT2Type);
        if (micOffT2Info != null && micOffT2Info.Any())
        {
            yield return new MicrophoneOffT2Warning(micOffT2Info, this, shortcutT2Enabled, deeplinkT2Enabled, micOffT2Type);
        }

        var balanceControlInfo = alertWatch?.GetBalanceControlInfo();
        if (balanceControlInfo != null && balanceControlInfo.Any())
        {
            yield return new BalanceControlWarning(balanceControlInfo, this);
        }

        var duplicateIndicatorInfo = alertWatch?.GetIndicatorWarnings()?.ToList();
        if (duplicateIndicatorInfo != null && duplicateIndicatorInfo.Any())
        {
            yield return new DuplicateIndicatorWarning(duplicateIndicatorInfo, this);
        }

        var selfCheckSafeModeWarningInfo = alertWatch?.GetSelfCheckSafeModeWarningInfo();
        if (selfCheckSafeModeWarningInfo != null && selfCheckSafeModeWarningInfo.Any())
        {
            yield return new SelfCheckInSafeModeWarning(selfCheckSafeModeWarningInfo, this);
        }

        var aftonMicAccessoriesWarningInfo = alertWatch?.GetAftonMicAccessoriesWarningInfo();
        if (aftonMicAccessoriesWarningInfo != null && aftonMicAccessoriesWarningInfo.Any())
        {
            yield return new AftonMicAccessoriesWarning(aftonMicAccessoriesWarningInfo, this);
        }

        // Unlike the others, this warning comes from the session notes model, so it can appear
        // without an alert watch.
        if (fittingModel?.SessionNotes?.IsIncomplete == true)
        {
            yield return new SessionNotesWarning(this);
        }

        var automaticEdgeModePlusWarningInfo = alertWatch?.GetAutomaticEdgeModePlusWarningInfo();
        if (automaticEdgeModePlusWarningInfo != null && automaticEdgeModePlusWarningInfo.Any())
        {
            // True when any supported instrument has a hearing aid connected by Bluetooth to a
            // mobile device. Instruments without a hearing aid count as false, and a null list
            // gives false.
            var isMobile = fittingModel?.SupportedFittingInstruments?.Any(fi =>
            {
                var vha = fi.VirtualHearingAid;
                if (vha == null)
                {
                    return false;
                }
                return vha.IsBluetoothToMobileDevice();
            });
            yield return new AutomaticEdgeModePlusWarning(automaticEdgeModePlusWarningInfo, this, isMobile ?? false);
        }
    }

    /// <summary>
    /// The setter writes the preference and commits it at once. The change notification arrives
    /// through the PinNavMenuChanged subscription made in the constructor.
    /// </summary>
    public bool IsMenuPinned
    {
        get => _hiddenUserPreferences.PinNavMenu;
        set
        {
            _hiddenUserPreferences.PinNavMenu = value;
            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
        }
    }

    public string PatientName
    {
        get => _patientName;
        set => this.SetProperty(ref _patientName, value, nameof(PatientName));
    }

    public string PatientInitials
    {
        get => _patientInitials;
        set => this.SetProperty(ref _patientInitials, value, nameof(PatientInitials));
    }

    public IButtonViewModel ReleaseUIBlockingContextButton
    {
        get => _releaseUIBlockingContextButton;
        set => this.SetProperty(ref _releaseUIBlockingContextButton, value, nameof(ReleaseUIBlockingContextButton));
    }

    /// <summary>
    /// Setting a different, non-null workflow also opens its top available item. Setting the same
    /// value does nothing.
    /// </summary>
    public Workflow Workflow
    {
        get => _workflow;
        set
        {
            if (this.SetWorkflow(value) && _workflow != null) this.NavigateToWorkflow(_workflow);
        }
    }

    /// <summary>
    /// Returns true whenever the field changed, including a change to null. A change from null is
    /// tracked as a workflow start, and any other change as a workflow change. Clearing to null is
    /// neither logged nor tracked.
    /// </summary>
    private bool SetWorkflow(Workflow newWorkflow)
    {
        var old = _workflow;
        if (SetProperty(ref _workflow, newWorkflow, nameof(Workflow)))
        {
            if (_workflow != null)
            {
                BasicLogManager.GetLogger(GetType()).Info($"Workflow --> {_workflow.Id}".MakeSummaryString());
                if (old == null)
                {
                    TrackData.TrackWorkFlowStart(_workflow.Id.ToString());
                }
                else
                {
                    TrackData.TrackWorkFlowChange(newWorkflow.Id.ToString(), _workflow.Id.ToString());
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Queued with BeginInvoke at Send priority, so it runs after the current call stack unwinds
    /// but ahead of lower-priority dispatcher work. The workflow is captured, so a later change of
    /// _workflow does not affect this navigation.
    /// </summary>
    private void NavigateToWorkflow(Workflow workflow)
    {
        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
        {
            // AvailableItems comes from Workflow and keeps the definition order, so the first
            // entry is the highest-priority view currently available.
            var topPriorityWorkflowItem = workflow.AvailableItems.FirstOrDefault();
            if (topPriorityWorkflowItem != null)
            {
                var isActive = topPriorityWorkflowItem.InnerCommand?.IsActiveView;
                // Executes only when the item is known not to be the active view. A null inner
                // command gives null here and is skipped, as is an item that is already active.
                if (isActive == false)
                {
                    topPriorityWorkflowItem.Command.Execute(null);
                }
            }
        }));
    }

    /// <summary>
    /// Returns null when no registered fitting command has that view id.
    /// </summary>
    public IFittingViewNavigationButtonCommand GetNavigationCommand(FittingViewId fittingViewId) =>
        (IFittingViewNavigationButtonCommand)this.ViewNavigationCommands.FirstOrDefault(c => c is IFittingViewNavigationButtonCommand command && command.ViewId == fittingViewId);

    /// <summary>
    /// Each call returns a new command that asks the AppController to navigate to the given fitting
    /// view type.
    /// </summary>
    public DelegateCommand GetNavigationCommand(FittingViewType fittingViewType) => new(_ => AppController.Instance.NavigateToFitting(fittingViewType));

    private List<IViewNavigationButtonCommand> ViewNavigationCommands { get; } = [];
    public List<CommandButtonViewModel<IViewNavigationButtonCommand>> TopToolbarNavButtons { get; } = [];
    public List<IButtonViewModel> TopToolbarLinkButtons { get; } = [];
    public List<CommandButtonViewModel<IFittingViewNavigationButtonCommand>> FittingMenuButtons { get; } = [];
    public List<Workflow> Workflows { get; } = [];

    public CommunicationsViewModel CommunicationsViewModel { get; }

    public FittingFormulaViewModelBase FittingFormulaViewModel { get; }

    /// <summary>
    /// The tooltip is the explicit override if given, else the live command caption when
    /// showCaptionAsToolTip is set, else null. A custom click action runs before command.Execute
    /// with the same parameter. Without one, null is passed and the button view model handles the
    /// click itself.
    /// </summary>
    private CommandButtonViewModel<TCommand> CreateCommandButtonViewModel<TCommand>(TCommand command, string automationId, string captionOverride = null,
      string toolTipOverride = null, Action customClickAction = null, Func<bool> isAvailableOverride = null, Func<object, bool> canExecuteOverride = null,
      bool showCaptionAsToolTip = false)
      where TCommand : IButtonCommand
    {
        return new CommandButtonViewModel<TCommand>(command, automationId, captionOverride,
            toolTipOverride != null ? () => toolTipOverride : showCaptionAsToolTip ? () => command.Caption : null,
            isAvailableOverride,
            customClickAction != null ? (o) =>
            {
                customClickAction();
                command.Execute(o);
            } : null, canExecuteOverride);
    }

    /// <summary>
    /// FittingViewId is tried before FittingViewType, so a URI that parses as both resolves to the
    /// view command. A null URI returns null without logging, and an unparsed one logs a warning
    /// and returns null.
    /// </summary>
    public ICommand ResolveCommand(string uri)
    {
        if (uri == null) return null;

        if (EnumBasedUriExtensions.TryParseEnumBasedUri(uri, out FittingViewId fittingViewId))
        {
            return this.GetNavigationCommand(fittingViewId);
        }
        else if (EnumBasedUriExtensions.TryParseEnumBasedUri(uri, out FittingViewType fittingViewType))
        {
            return this.GetNavigationCommand(fittingViewType);
        }
        else
        {
            BasicLogManager.GetLogger(nameof(NavViewModel)).Warn($"Uri did to resolve to a valid command: {uri}");
            return null;
        }
    }

    /// <summary>
    /// With no controller, the session type is NotInAFittingSession and IsInFitting is false.
    /// </summary>
    public FittingSessionType ActiveSessionType => _sessionController?.FittingSessionType ?? FittingSessionType.NotInAFittingSession;
    public bool IsInFitting => ActiveSessionType != FittingSessionType.NotInAFittingSession;

    /// <summary>
    /// Moves every subscription from the old controller to the new one. The order is: unsubscribe
    /// the old controller, swap, reset Warnings to empty, subscribe the new one, rearm the timer,
    /// then refresh the office-system view model and raise notifications. The new controller must
    /// provide a fitting model with a FittingDataManager and alert watch, because they are read
    /// without null checks. The timer is not started here, so warnings first appear after an alert
    /// or notes event.
    /// </summary>
    public SessionControllerBase SessionController
    {
        get => _sessionController;
        set
        {
            if (_sessionController != value)
            {
                if (_sessionController != null)
                {
                    _sessionController.Saved -= OnSessionSaved;
                    _sessionController.FittingSessionTypeChanged -= SessionController_FittingSessionTypeChanged;

                    var sessionNotesModel = _sessionController.FittingController.Model.SessionNotes;
                    if (sessionNotesModel != null)
                    {
                        sessionNotesModel.Updated -= AlertStateChanged;
                    }

                    // Unsubscribes from the stored watch instance, not from a fresh lookup through
                    // the model.
                    _alertWatch.AlertChanged -= AlertStateChanged;
                    _alertWatch = null;
                }

                _sessionController = value;

                // Warnings are emptied on every change, but HasNewWarnings keeps its value.
                this.Warnings = new WarningsViewModel([]);

                if (_sessionController != null)
                {
                    _sessionController.Saved += OnSessionSaved;
                    _sessionController.FittingSessionTypeChanged += SessionController_FittingSessionTypeChanged;

                    var sessionNotesModel = _sessionController.FittingController.Model.SessionNotes;
                    if (sessionNotesModel != null)
                    {
                        sessionNotesModel.Updated += AlertStateChanged;
                    }

                    _alertWatch = _sessionController.FittingController.Model.FittingDataManager.InstrumentAlertWatch;
                    _alertWatch.AlertChanged += AlertStateChanged;

                    // One timer is created lazily and reused for every later controller.
                    if (_warningTimer == null)
                    {
                        _warningTimer = new DispatcherTimer();
                        _warningTimer.Tick += WarningTimer_Tick;
                    }

                    // Rearms the longer 1 s first interval, which the next tick shortens to 250
                    // ms.
                    _isInitialFittingAlert = true;
                    _warningTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
                }

                // Also recomputes HasInitialSaveOccurred for the new controller, which is false
                // when it is null.
                UpdateOfficeSystemFittingViewModel();
                this.OnPropertyChanged(nameof(InstrumentHALockCodeWatch));
                this.OnPropertyChanged(nameof(ActiveSessionType));
                this.OnPropertyChanged(nameof(IsInFitting));
                this.OnPropertyChanged(nameof(SessionController));
            }
        }
    }

    /// <summary>
    /// Computed on each read, so the setter raises its change notification whenever the controller
    /// changes.
    /// </summary>
    public InstrumentHALockCodeWatch InstrumentHALockCodeWatch => this.SessionController?.FittingController?.Model?.FittingDataManager?.InstrumentHALockCodeWatch;

    public FittingSessionViewModel OfficeSystemFittingViewModel
    {
        get => _officeSystemFittingViewModel;
        set => this.SetProperty(ref _officeSystemFittingViewModel, value, nameof(OfficeSystemFittingViewModel));
    }

    public bool HasInitialSaveOccurred
    {
        get => _hasInitialSaveOccurred;
        set => this.SetProperty(ref _hasInitialSaveOccurred, value, nameof(HasInitialSaveOccurred));
    }

    private HiddenUserPreferencesFacade _hiddenUserPreferences;
    /// <summary>
    /// Created only once a controller is set. AlertStateChanged is subscribed only after that point
    /// in the same setter.
    /// </summary>
    private DispatcherTimer _warningTimer;
    /// <summary>
    /// True until the first tick after a controller change, which selects the 1 s interval for that
    /// tick.
    /// </summary>
    private bool _isInitialFittingAlert;
    private string _patientName;
    private string _patientInitials;
    private IButtonViewModel _releaseUIBlockingContextButton;
    private Workflow _workflow;
    private bool _isNavigationBlocked;
    private SessionControllerBase _sessionController;
    /// <summary>
    /// Holds the watch subscribed in the SessionController setter, so the same instance can be
    /// unsubscribed later.
    /// </summary>
    private InstrumentAlertWatch _alertWatch;
    private FittingSessionViewModel _officeSystemFittingViewModel;
    private bool _hasInitialSaveOccurred;
    private bool _hasNewWarnings;
    private WarningsViewModel _warnings;

    /// <summary>
    /// Stored and announced only. Nothing in this class reads it to block navigation.
    /// </summary>
    public bool IsNavigationBlocked { get => _isNavigationBlocked; set => this.SetProperty(ref _isNavigationBlocked, value, nameof(IsNavigationBlocked)); }

    /// <summary>
    /// The same instance is also the last entry of TopToolbarLinkButtons.
    /// </summary>
    public IButtonViewModel TeleHearButton { get; }
    public IButtonViewModel EditSimulationButton { get; }
    public IButtonCommand ApplySettingsCommand { get; }
    public IButtonViewModel AudiogramButton { get; }
    public IButtonViewModel PastSessionButton { get; }
    public IButtonViewModel ScifModeButton { get; }
    public IButtonViewModel UndoButton { get; }
    public IButtonViewModel AodButton { get; }
    public IButtonViewModel TroubleshootingButton { get; }
    public IButtonViewModel ReportAProblemButton { get; }
    public IButtonViewModel FittingSummaryButton { get; }
    public IButtonViewModel SessionNotesButton { get; }
    public IButtonViewModel EndSessionButton { get; }
    public IButtonCommand OpenDeviceAccessSettingsCommand { get; }
    public IButtonCommand UpdateFirmwareCommand { get; }
}
