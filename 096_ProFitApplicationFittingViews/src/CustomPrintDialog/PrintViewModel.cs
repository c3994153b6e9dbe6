/*
 * Backs a print dialog that offers six report types and lets the user print or preview the
 * selected one with its options. The constructor builds the commands and then calls CreateReports.
 * CreateReports builds one entry per report type, with its option set and its enabled state, from
 * the fitting controller, the active view and the office system. It then marks either the
 * requested report or the one picked by GetDefaultReportOption as selected. Selection is held on
 * the entries themselves, and the OK and preview commands only run while a selected entry is
 * enabled. Both record tracking data before calling the print manager.
 */
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Accessories;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.CustomPrintDialog;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Linq;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
    /// <summary>
    /// Each ReportViewModel it creates receives this instance as its last constructor argument.
    /// </summary>
    public class PrintViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Read when building option sets and when deciding which reports are enabled and which is
        /// the default.
        /// </summary>
        private readonly FittingController _controller;
        /// <summary>
        /// Closed on Cancel, and after Print reports success.
        /// </summary>
        private readonly IWPFDialog _dialog;
        /// <summary>
        /// Performs the actual print or preview for the selected report type and its options.
        /// </summary>
        private readonly IPrintManager _printManager;
        private DelegateCommand _okCommannd;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _printPreviewCommand;

        public PrintViewModel(FittingController controller, IWPFDialog dialog, IPrintManager printManager, Report? defaultReport = null)
        {
            _controller = controller;
            _dialog = dialog;
            _printManager = printManager;

            // The commands are created before CreateReports marks an entry selected, because
            // OnSelectedReportChanged calls FireCanExecuteChanged on them without a null check.
            OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            PrintPreviewCommand = new DelegateCommand(ExecutePrintPreview, CanExecutePrintPreview);

            CreateReports(defaultReport);
        }

        /// <summary>
        /// Replaced as a whole by CreateReports; each report type appears once, so lookups with
        /// First find exactly one entry.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ReportViewModel> Reports { get; set; }

        /// <summary>
        /// Returns null when no entry is selected. The execute methods dereference it directly,
        /// relying on the CanExecute checks that require a selected, enabled entry.
        /// </summary>
        public ReportViewModel SelectedReport => Reports.FirstOrDefault(r => r.IsSelected);

        /// <summary>
        /// Raises the change for the derived SelectedReport and makes both commands re-query
        /// CanExecute, so the buttons follow the selection.
        /// </summary>
        internal void OnSelectedReportChanged()
        {
            OnPropertyChanged(nameof(SelectedReport));
            OkCommand.FireCanExecuteChanged();
            PrintPreviewCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Picks a candidate from the active view, overriding it as later checks match, and then
        /// falls back to the fitting report when the candidate is missing or disabled.
        /// </summary>
        private ReportViewModel GetDefaultReportOption()
        {
            IView v = AppController.Instance.ActiveView;
            ReportViewModel reports = null;

            // Only a starting candidate: while in a fitting, the checks below can overwrite it.
            if (v.IsViewType(CounselingToolsViewType.HearingLossSimulator))
            {
                reports = Reports.First(r => r.ReportType == Report.HearingLossSimulation);
            }


            // Later matches win. For example, a view that is both a user control view and the data
            // log view ends up with the data log report.
            if (_controller.IsInFitting)
            {
                IFittingView fittingView = v as IFittingView;


                if (fittingView != null && fittingView.ViewType.IsUserControlView())
                {
                    reports = Reports.First(r => r.ReportType == Report.DeviceGuide);
                }

                if (v.IsViewType(FittingViewType.VerifyComfort) && IsVerificationReportAvailable())
                {
                    reports = Reports.First(r => r.ReportType == Report.Verification);
                }

                if (v.IsViewType(FittingViewType.DataLog))
                {
                    reports = Reports.First(r => r.ReportType == Report.DataLog);
                }
            }
            else if (reports == null && OfficeSystemRoot.Instance.HasCurrentClient && OfficeSystemRoot.Instance.SupportsAudiogramReport)
            {
                reports = Reports.First(r => r.ReportType == Report.Audiogram);
            }

            // A disabled candidate is not returned. For example, in the data log view with too
            // little data, the data log entry is disabled and the fitting report is chosen.
            if (reports != null && reports.IsEnabled)
            {
                return reports;
            }

            // The fitting report entry is always in the list, so this First cannot fail for lack
            // of a match.
            return Reports.First(r => r.ReportType == Report.FittingOffice);
        }

        public void CreateReports(Report? defaultReport)
        {
            // Tests the type of the active view, which is separate from _controller.IsInFitting
            // used elsewhere. The two can differ.
            bool isInFittingView = AppController.Instance.ActiveView is IFittingView;


            // Each entry computes its own options and enabled flags at this moment, so the list
            // reflects the state at the time the dialog is opened.
            Reports = new System.Collections.Generic.List<ReportViewModel>
            {
            CreateFittingOffice(isInFittingView),
            CreateDeviceGuide(isInFittingView),
            CreateDataLog(isInFittingView),
            CreateVerification(isInFittingView),
            CreateHearingLoss(),
            CreateAudiogram()
            };

            // A requested report must be one of the six types above, otherwise First throws
            // InvalidOperationException. It is selected even when its entry is disabled, which
            // leaves OK and preview unavailable.
            if (defaultReport != null)
            {
                Reports.First(x => x.ReportType == defaultReport.Value).IsSelected = true;
            }
            else
            {
                GetDefaultReportOption().IsSelected = true;
            }
        }

        private ReportViewModel CreateAudiogram()
        {
            // The two flags come from the office system: whether audiogram reports are supported
            // and whether a client is currently open.
            return new ReportViewModel(UITranslator.GetString(Reports_Strings.DC_REPORT_TEMLATE_NAME_AUDIOGRAM), null, string.Empty, OfficeSystemRoot.Instance.SupportsAudiogramReport, OfficeSystemRoot.Instance.HasCurrentClient, Report.Audiogram, this);
        }

        private ReportViewModel CreateHearingLoss()
        {
            // The controller two levels up supplies the hearing loss simulator controller, which
            // decides the second flag.
            return new ReportViewModel(UITranslator.GetString(Reports_Strings.REPORT_HEARINGLOSSSIMULATION), null, string.Empty, true, _controller.Parent.Parent.CounselingToolsController.CanCreateHearingLossSimulatorReport, Report.HearingLossSimulation, this);
        }

        private ReportViewModel CreateVerification(bool isInFittingView)
        {
            // Verification needs both a fitting view and visible captured curves on an enabled
            // preset.
            bool isVerificationAvailable = isInFittingView && IsVerificationReportAvailable();
            return new ReportViewModel(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_TEMPLATE_VERIFICATION), null, string.Empty, true, isVerificationAvailable, Report.Verification, this);
        }

        /// <summary>
        /// True when any single side from the supported sides has its current preset enabled and
        /// shows a captured real-time curve. For example, a binaural fitting with curves visible
        /// only on the left, where the left preset is enabled, gives true.
        /// </summary>
        private bool IsVerificationReportAvailable()
        {
            return
                _controller.Model.SupportedSide.GetSingleDormerex2SideIterator().Any(
                    singleSide => _controller.Model.SideContexts[singleSide].IsCurrentPresetEnabled
                    && _controller.Model.FittingDataManager.RealTimeCaptureManager.AreAnyCapturedCurvesVisible(singleSide.ToFittingSide()));
        }

        /// <summary>
        /// Static and public, so the option set can be built for a given controller without a
        /// dialog instance.
        /// </summary>
        public static FittingReportOptions GetFittingOfficeReportOptions(FittingController controller)
        {
            var options = new FittingReportOptions();
            // Keeps streaming dependent on graphs or numeric output. When both are unchecked,
            // streaming is disabled and unchecked. The closure reads options when it runs, so it
            // sees the streaming option assigned further down.
            Action updateStreamingOption = () =>
            {
                if (options.IncludeGraphsOption.IsChecked || options.IncludeNumericOption.IsChecked)
                {
                    options.IncludeStreamingOption.IsEnabled = true;
                }
                else
                {
                    options.IncludeStreamingOption.IsEnabled = false;
                    options.IncludeStreamingOption.IsChecked = false;
                }
            };
            // Numeric information and graphs both carry the callback, so toggling either one
            // re-evaluates the streaming option.
            options.IncludeNumericOption = new ReportOption(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_NUMERICINFORMATION), true, true, false, "Include numeric info", false, updateStreamingOption);
            options.IncludeGraphsOption = new ReportOption(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_GRAPHS), true, true, false, "Include graphs", false, updateStreamingOption);

            // Comparing with true turns a null instrument pair into false, as well as a pair where
            // no instrument has hearing aid Meco controls.
            bool hasFittingInstrumentReceivedStreamingData = controller.Model.FittingInstruments?.ViewFrom(controller.Model.SupportedSide).Any(fi => fi.GetMecoControls(MecoModelInputSource.HearingAid) != null) == true;

            options.IncludeStreamingOption = new ReportOption(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_INCLUDE_STREAMING), hasFittingInstrumentReceivedStreamingData, false, false, "Include streaming", false, null);

            // Session notes are read from the application's session controller, not from the
            // controller passed in.
            SessionNotesModel sessionNotes = AppController.Instance.SessionController.FittingController.Model.SessionNotes;
            // Null notes or empty report content both give false for the second flag.
            options.IncludeSessionNotesOption = new ReportOption(UITranslator.GetString(Reports_Strings.DC_REPORT_OPTION_INCLUDE_SESSION_NOTES), true, sessionNotes?.IsFittingReportContentEmpty == false, false, "Include session notes", false, null);

            // Needs a fitting, plus an instrument with a virtual hearing aid that has either
            // graphs for its current state or an earlier measurement.
            bool hasFittingInstrumentRealEarData = controller.IsInFitting && (controller.Model.SupportedFittingInstruments?.Any(fi => fi.VirtualHearingAid != null && (
                fi.AutoRealEarMeasurementDataManager?.TryGetGraphAndLegendPathsForCurrentInstrumentState(out _, out _, true) == true ||
                fi.AutoRealEarMeasurementDataManager?.GetPreviousAutoRealEarMeasurementDataModel() != null)) == true);

            // Narrower than the line above: it accepts only current-state graphs or a measurement
            // from the current session. Data from only a previous session gives real ear data true
            // but results false.
            bool hasFittingInstrumentAutoRealEarResults = hasFittingInstrumentRealEarData && (controller.Model.SupportedFittingInstruments?.Any(fi =>
                fi.VirtualHearingAid != null && (
                    fi.AutoRealEarMeasurementDataManager?.TryGetGraphAndLegendPathsForCurrentInstrumentState(out _, out _, true) == true ||
                    fi.AutoRealEarMeasurementDataManager?.GetAutoRealEarMeasurementDataModelFromCurrentSession() != null)) == true);

            options.IncludeAutoRemOption = new ReportOption(
                UITranslator.GetString(Reports_Strings.DC_REPORT_OPTION_INCLUDE_AUTOREMGRAPHS),
                true,
                hasFittingInstrumentRealEarData,
                hasFittingInstrumentAutoRealEarResults,
                "Include REM Target Match Graphs", false, null);

            bool hasAutoFitSupport = controller.IsInFitting && controller.Model.SupportsFeature(FittingFeatures.AutoFit);
            // This looks only at CurrentSide, while hasAutoFitSupport does not depend on the side.
            // Results count only once the state has reached Measured and the update was of the
            // AutoFit type.
            bool hasAutoFitResults = controller.Model.FittingInstruments?.ViewFrom(controller.Model.CurrentSide).Any(fi => fi.AcousticOptionSideManager.AcousticModelUpdateManager.CurrentState >= FittingLogicCore.Managers.AcousticModelUpdateDataState.Measured
                && fi.AcousticOptionSideManager.AcousticModelUpdateManager.AcousticModelUpdateType == PRINOZO.VirtualFitting.Features.MeasuredRealEarData.AcousticModelOptimizationType.AutoFit) == true;
            // The second flag requires both AutoFit support and measured AutoFit results on the
            // current side.
            options.IncludeAutoFitOption = new ReportOption(
                UITranslator.GetString(Reports_Strings.DC_REPORT_OPTION_INCLUDE_AUTOFITGRAPHS),
                hasAutoFitSupport,
                hasAutoFitSupport && hasAutoFitResults,
                hasAutoFitResults,
                "Include AutoFit Graphs", false, null);

            return options;
        }

        private ReportViewModel CreateFittingOffice(bool isInFittingView)
        {
            // Uses the same static builder as outside callers, applied to this dialog's
            // controller.
            return new ReportViewModel(UITranslator.GetString(Reports_Strings.DC_REPORT_TEMPLATE_FITTINGOFFICE), GetFittingOfficeReportOptions(_controller), string.Empty, true, isInFittingView, Report.FittingOffice, this);
        }

        private ReportViewModel CreateDeviceGuide(bool isInFittingView)
        {
            // Outside a fitting only the tips and language options below are filled in. The
            // accessory and smartphone options keep their defaults.
            DeviceGuideReportOptions options = new DeviceGuideReportOptions();


            if (_controller.IsInFitting)
            {
                IReadOnlyPair<IFittingInstrument> fiAccessories = _controller.Model.FittingInstruments;
                // Either is true when the check holds on either side. Here it requires the classic
                // accessories feature with non-null BLE accessories.
                bool hasAccessories = fiAccessories.Either((fi, side) => fi.VirtualHearingAid?.GetComponent<IAccessoriesFeature>()?.BleAccessories != null);
                bool hasLeAudioAccessories = fiAccessories.Either((fi, side) => fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Accessories.LEAudio.IAccessoriesLEAudioFeature>() != null);
                // Accessory options are built only when patient BLE is not blocked and some kind
                // of accessory feature exists.
                if (_controller.IsInFitting && !_controller.Model.IsPatientBleBlocked && (hasAccessories || hasLeAudioAccessories))
                {
                    bool isSimulatedDevice = fiAccessories.Either((fi, side) => fi.Source == FittingInstrumentSource.Simulated);
                    // The remote and TV streamer capabilities use the same configuration feature,
                    // and both require classic BLE accessories.
                    bool canPairRemote = UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.ShowBothParisAndStarLink2Remotes) & hasAccessories;
                    bool canPairTVStreamer = UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.ShowBothParisAndStarLink2Remotes) & hasAccessories;
                    bool canPairMiniRemote = UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.MiniRemoteMic);

                    bool mfaPaired = false;
                    bool tvStreamerPaired = false;
                    bool miniRemotePaired = false;
                    bool isRemotePaired = false;
                    bool tableMicPaired = false;

                    bool hasAnyAccessories = hasAccessories | hasLeAudioAccessories;

                    // A simulated device has no real pairings, so each accessory is treated as
                    // paired, or as paired whenever the configuration allows it.
                    if (isSimulatedDevice)
                    {
                        mfaPaired = canPairTVStreamer;
                        tvStreamerPaired = true;
                        miniRemotePaired = canPairMiniRemote;
                        tableMicPaired = true;
                        isRemotePaired = true;
                    }
                    else if (hasAccessories)
                    {
                        // Pairing flags are ORed across both sides, so an accessory paired on one
                        // side counts for the report. Sides without the feature are skipped.
                        foreach (IAccessoriesFeature accessories in fiAccessories.Select(fi => fi.VirtualHearingAid?.GetComponent<IAccessoriesFeature>()))
                        {
                            if (accessories != null)
                            {
                                mfaPaired |= accessories.BleAccessories.IsAccessoryPaired(StreamingAccessory.MultiFunctionAccessory);
                                isRemotePaired |= accessories.BleAccessories.IsRemoteControlPaired;
                                tvStreamerPaired |= accessories.BleAccessories.IsAccessoryPaired(StreamingAccessory.TVStreamer);
                                miniRemotePaired |= accessories.BleAccessories.IsAccessoryPaired(StreamingAccessory.MiniRemoteMic);
                                tableMicPaired |= accessories.BleAccessories.IsAccessoryPaired(StreamingAccessory.NuanceTableMic);
                            }
                        }
                    }
                    else if (hasLeAudioAccessories)
                    {
                        // Reached only when there is no classic accessories feature. LE Audio
                        // pairing is read from bonded device categories, and the TV streamer from
                        // broadcast devices.
                        var streamingServices = fiAccessories.Convert(i => i.MarketedHearingAidController?.HearingAidController?.GetComponent<PRINOZO.Fitting.Services.LEAudioDevice.ILEAudioDeviceService>());
                        isRemotePaired = streamingServices.Any(s => s.BondedDevices.Any(d => d.DeviceCategory == PRINOZO.Fitting.Services.LEAudioDevice.BondedDeviceCategory.RemoteControl));
                        miniRemotePaired = streamingServices.Any(s => s.BondedDevices.Any(d => d.DeviceCategory == PRINOZO.Fitting.Services.LEAudioDevice.BondedDeviceCategory.RemoteMicrophone));
                        tableMicPaired = streamingServices.Any(s => s.BondedDevices.Any(d => d.DeviceCategory == PRINOZO.Fitting.Services.LEAudioDevice.BondedDeviceCategory.MicrophonePod));
                        tvStreamerPaired = streamingServices.Any(s => s.BroadcastDevices.Any(d => d.DeviceIdentifier == PRINOZO.Fitting.Services.LEAudioDevice.BroadcastDeviceIdentifier.ZenrovioTVStreamer));
                    }

                    // Chooses one of four labels, by remote pairing support and by LE Audio versus
                    // classic accessories.
                    string remoteControlText = canPairRemote
                        ? hasLeAudioAccessories ? UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_LEREMOTE) : UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_REMOTECONTROL2)
                        : hasLeAudioAccessories ? UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_LEREMOTECONTROL) : UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_REMOTE);
                    options.IncludeStarLink2Remote = new ReportOption(remoteControlText, true, true, isRemotePaired, "Include remote control 2.0", false, null);
                    options.IncludeTVStreamer = new ReportOption(hasLeAudioAccessories ? UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_LETVSTREAMER) : UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_TVSTREAMER), true, true, tvStreamerPaired, hasLeAudioAccessories ? "Include LE Audio TV Streamer" : "Include TV Streamer", false, null);
                    // The MFA option is gated on the TV streamer capability and counts as paired
                    // only when that capability is present too.
                    options.IncludeMFA = new ReportOption(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_MFA), hasAnyAccessories & canPairTVStreamer, canPairTVStreamer, canPairTVStreamer & mfaPaired, "Include MFA", false, null);
                    options.IncludeMiniRemote = new ReportOption(hasLeAudioAccessories ? UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_LEMINIREMOTE) : UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_MINIREMOTE), hasAnyAccessories & canPairMiniRemote, canPairMiniRemote, canPairMiniRemote & miniRemotePaired, hasLeAudioAccessories ? "Include LE Audio Remote Mic" : "Include Mini Remote Mic", false, null);
                    options.IncludeTableMic = new ReportOption(hasLeAudioAccessories ? UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_LETABLEMIC) : UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_TABLEMIC), hasAnyAccessories, true, tableMicPaired, hasLeAudioAccessories ? "Include LE Audio Table Mic" : "Include Nuance", true, null);
                }

                // The smartphone option is added only when the manufacturer supports it, either
                // side streams to mobile devices, and BLE is not blocked.
                if (DeviceGuideReportOptions.ManufacturerSupportsSmartphoneCompatibility())
                {
                    bool virtualHearingAidSupportsBleToMobileDevice = fiAccessories.Either((fi, side) =>
                    {
                        var virtualHearingAid = fi.VirtualHearingAid;
                        return virtualHearingAid != null && virtualHearingAid.IsBluetoothToMobileDevice();
                    });
                    if (virtualHearingAidSupportsBleToMobileDevice && !_controller.Model.IsPatientBleBlocked)
                    {
                        options.IncludeSmartphoneCompatibility = new ReportOption(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_SMARTPHONECOMPATIBILITY), true, true, true, "Include smartphone compatibility", false, null);
                    }
                }
            }

            // Tips and language are set in every case, inside or outside a fitting.
            options.IncludeTips = new ReportOption(UITranslator.GetString(Reports_Strings.DC_DC_REPORT_OPTION_TIPS_FOR_SUCCESS), true, true, true, "Include tips for success", false, null);

            options.LanguageOption = DeviceGuideLanguageOptionFactory.BuildPrintLanguageReportOption();

            return new ReportViewModel(UITranslator.GetString(Reports_Strings.DC_REPORT_TEMPLATE_DEVICEGUIDE), options, string.Empty, true, isInFittingView, Report.DeviceGuide, this);
        }

        private ReportViewModel CreateDataLog(bool isInFittingView)
        {
            // The same flag fills all three flags of the gain adaptation option. Outside a fitting
            // it is false.
            bool supportsAcousticPercentages = _controller.IsInFitting && _controller.Model.FittingInstruments.Either((fi, side) => fi.DataLogSideManager.AreAcousticPercentagesSupported);

            DataLogReportOptions options = new DataLogReportOptions
            {
                IncludeGainAdaptationData = new ReportOption(UITranslator.GetString(Reports_Strings.DC_REPORT_OPTION_DATA_LOG_GAIN_ADAPTATION), supportsAcousticPercentages, supportsAcousticPercentages, supportsAcousticPercentages, "Include Gain Adaptation data", false, null),
            };

            // The gain adaptation option is set up even when the data log report itself is
            // disabled.
            return new ReportViewModel(UITranslator.GetString(Reports_Strings.DC_REPORT_TEMPLATE_DATALOG), options, string.Empty, true, IsDataLogReportSupported(isInFittingView), Report.DataLog, this);
        }

        private bool IsDataLogReportSupported(bool isInFittingView)
        {
            // Not being in a fitting view disables the report without touching the instruments.
            if (!isInFittingView)
            {
                return false;
            }
            // A side qualifies only if it is not an ATC source, supports data logging, has logging
            // switched on and has enough data. The && order means the feature lookup only runs for
            // sides that passed the earlier checks.
            return _controller.Model.FittingInstruments.Either((fi, side) => fi.Source != FittingInstrumentSource.ATC
                                                                             && fi.DataLogSideManager.IsDataLogSupported
                                                                             && fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.DataLog.IDataLogFeature>().IsDataLoggingEnabled.Position
                                                                             && fi.DataLogSideManager.DataLogService.HasSufficientData);
        }

        public DelegateCommand OkCommand
        {
            // SetProperty raises the change notification, so rebinding a command reaches the view.
            get => _okCommannd;
            set => SetProperty(ref _okCommannd, value);
        }

        public DelegateCommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        public DelegateCommand PrintPreviewCommand
        {
            get => _printPreviewCommand;
            set => SetProperty(ref _printPreviewCommand, value);
        }

        private void ExecuteCancel(object obj)
        {
            // Closes without printing and without recording tracking data.
            _dialog.PerformClose();
        }

        private bool CanExecutePrintPreview(object arg)
        {
            // Same rule as for OK: some selected entry must also be enabled.
            return Reports.Any(r => r.IsSelected && r.IsEnabled);
        }

        private void ExecutePrintPreview(object obj)
        {
            // Tracking is recorded before the preview, so it is logged even if the preview fails.
            DoDataTracking("Print Preview");
            _printManager.PrintPreview(SelectedReport.ReportType, SelectedReport.ReportOptions);
        }

        /// <summary>
        /// Sends the button label, a readable report id and each option's tracking name and value
        /// for the selected report.
        /// </summary>
        private void DoDataTracking(string button)
        {
            //Record data tracking
            System.Collections.Generic.Dictionary<string, string> selectedOptions = new System.Collections.Generic.Dictionary<string, string>();
            if (SelectedReport.Options != null)
            {
                foreach(ReportOption reportOption in SelectedReport.Options)
                {
                    // Dictionary.Add throws on a repeated key, so the tracking names within one
                    // report's options must be distinct.
                    selectedOptions.Add(reportOption.DataTrackingName, reportOption.DataTrackingValue);
                }
            }
            TrackData.TrackPrintButtonClicked(button, GetDataTrackingId(SelectedReport.ReportType), selectedOptions);
        }

        private bool CanExecuteOk(object arg)
        {
            //If the selected report is enabled, enable ok
            return Reports.Any(r => r.IsSelected && r.IsEnabled);
        }

        private void ExecuteOk(object obj)
        {
            DoDataTracking("Print");
            // The dialog closes only when Print returns true. Otherwise it stays open with the
            // same selection so the user can retry.
            if (_printManager.Print(SelectedReport.ReportType, SelectedReport.ReportOptions))
            {
                _dialog.PerformClose();
            }
        }

        private string GetDataTrackingId(Report reportType)
        {
            // Report types without a case, including any added later, are tracked as "Unknown
            // report".
            switch (reportType)
            {
                case Report.DeviceGuide:
                    return "Device Guide";
                case Report.FittingOffice:
                    return "Fitting report";
                case Report.DataLog:
                    return "Data Log report";
                case Report.Verification:
                    return "Verification report";
                case Report.HearingLossSimulation:
                    return "Hearing loss simulator report";
                case Report.LifestyleAssessment:
                    return "LifeStyle report";
                case Report.Order:
                    return "Order report";
                case Report.Audiogram:
                    return "Audiogram report";
                default:
                    return "Unknown report";
            }
        }
    }
}
