/*
 * Exposes one hearing aid side's configuration flags, identifiers and selections as bindable
 * checkbox, text box, adjustment and combo box view models, with most labels carrying the side
 * text read from the fitting configuration feature. The constructor resolves the feature
 * components from the hearing aid controller and subscribes to its FeatureStateChanged event,
 * while each collection is built lazily on first read and then cached in a field. Checkbox and
 * text box entries carry a setter delegate that writes user edits back to a feature or the device
 * model, and an updater delegate that re-reads the source. On each feature state change the
 * handler runs these updaters so the view follows the aid, and Dispose unsubscribes and disposes
 * the checkboxes and any adjustments already built. Combo box selections parse enum names and
 * either write a feature property or queue a CROS conversion task.
 */
namespace ProFit.Application.TechnicalToolbox
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using static PRINOZO.Common.Extensions.System.ThreadSafe;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
    using PRINOZO.VirtualFitting.Features.GainAcclimation;
    using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.Features.RemoteProgramming;
    using PRINOZO.VirtualFitting.Features.VolumeControl;
    using ProFit.Application.TechnicalToolbox.AudiologyFeatures;
    using ProFit.Application.TechnicalToolbox.Entity;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.Framework.Communications;
    using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    #endregion

    /// <summary>
    /// Holds no state of its own beyond cached view models and selections; the feature objects it
    /// reads are resolved once in the constructor and never replaced.
    /// </summary>
    public class ManufacturerDataAreaSideViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Text form of the fitting configuration's side, fixed at construction and used as the
        /// prefix of every side-specific label.
        /// </summary>
        private readonly string _sideString;

        private readonly IDeviceModel _deviceModel;
        private readonly IRemoteProgrammingFeature _remoteProgrammingFeature;
        private readonly IHearingAidController _hearingAidController;
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IGainAcclimationFeature _gainAcclimationFeature;
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        /// <summary>
        /// Null when the aid has no measured real ear data feature; the AMO checks below use type
        /// patterns on it, which yield false for null.
        /// </summary>
        private readonly IAcousticModelOptimizationSubFeature _amoSubFeature;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        /// These cached collections stay null until their getters first run; Dispose and the
        /// state-change handler go through the getters, so reading them there can trigger
        /// construction.
        /// </summary>
        private ObservableCollection<CheckboxPropertyViewModel> _checkboxes;
        private IEnumerable<AdjustmentViewModel> _adjustments;
        private ObservableCollection<TextBoxPropertyViewModel> _textBoxes;
        private string _crosDeviceTypeSideLabel;
        /// <summary>
        /// Null means not yet computed; the getter fills it on first read and never recomputes it.
        /// </summary>
        private bool? _isCrosDeviceTypeEnabled;
        /// <summary>
        /// Static option lists are shared by every instance and filled once from enum names on
        /// first read.
        /// </summary>
        private static IList<string> _crosDeviceTypeOptions;
        private string _selectedCrosDeviceType;
        private static IList<string> _fittingProgressOptions;
        private string _selectedfittingProgress;
        private static IList<string> _patientAgeGroupOptions;
        private string _selectedpatientAgeGroup;

        #endregion

        #region Constructors

        /// <summary>
        /// Requires the controller to supply a fitting configuration feature, since its Side is
        /// read directly here; the other components may be absent and are null-checked where used.
        /// </summary>
        public ManufacturerDataAreaSideViewModel(IHearingAidController hearingAidController, IDeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
            _hearingAidController = hearingAidController;

            _remoteProgrammingFeature = _hearingAidController.GetComponent<IRemoteProgrammingFeature>();
            _volumeControlFeature = _hearingAidController.GetComponent<IVolumeControlFeature>();
            _acousticOptionsFeature = _hearingAidController.GetComponent<IAcousticOptionsFeature>();
            _gainAcclimationFeature = _hearingAidController.GetComponent<IGainAcclimationFeature>();
            _fittingConfigurationFeature = _hearingAidController.GetComponent<IFittingConfigurationFeature>();
            // The sub-feature is taken from the measured real ear data feature, so the conditional
            // access leaves it null when that feature is missing.
            _amoSubFeature = _hearingAidController.GetComponent<IMeasuredRealEarDataFeature>()?.AcousticModelOptimizationSubFeature;

            _patientInformationFeature = _hearingAidController.GetComponent<IPatientInformationFeature>();

            // Side.Position is cast to string, so the label prefix is whatever text that position
            // holds.
            _sideString = (string)_fittingConfigurationFeature.Side.Position;

            // Unsubscribed in Dispose; without that, the controller would keep this view model
            // alive and keep calling the handler.
            _hearingAidController.FeatureStateChanged += OnFittingFeatureStateChanged;

        }
        #endregion

        #region Properties

        public ObservableCollection<CheckboxPropertyViewModel> Checkboxes
        {
            get
            {
                // Built only once; later reads return the same collection, so rows added
                // conditionally below reflect the feature state at the first read.
                if (_checkboxes != null) return _checkboxes;

                _checkboxes = new ObservableCollection<CheckboxPropertyViewModel>
                {
                    new CheckboxPropertyViewModel
                    {
                        // Each entry pairs an initial value, a setter that writes the user's
                        // choice to the feature, and an updater that the state-change handler
                        // calls to re-read the feature.
                        IsChecked = _fittingConfigurationFeature.AcousticOptionsPromptOccurred,
                        DisplayString = SideSpecificDisplayString("Acoustic Options Prompt Occurred"),
                        Tooltip = $"Determines whether or not to show the acoustic options dialog when entering a fitting",
                        BackingPropertySetter = isChecked => { _fittingConfigurationFeature.AcousticOptionsPromptOccurred = isChecked; },
                        CheckboxUpdater =
                            (checkbox) =>
                            {
                                // Re-reads the live feature value, so a change made elsewhere on
                                // the aid shows up after the next FeatureStateChanged event.
                                checkbox.IsChecked = _fittingConfigurationFeature.AcousticOptionsPromptOccurred;
                            }
                    },
                    new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.ReceiverChangeInProgress,
                        DisplayString = SideSpecificDisplayString("Receiver Change In Progress"),
                        Tooltip = $"True if Pro Fit was interrupted in the middle of a receiver change",
                        BackingPropertySetter = isChecked => { _fittingConfigurationFeature.ReceiverChangeInProgress = isChecked; },
                        CheckboxUpdater =
                            (checkbox) =>
                            {
                                checkbox.IsChecked = _fittingConfigurationFeature.ReceiverChangeInProgress;
                            }
                    },
                    new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.IsChangedByBestFitPro,
                        Tooltip = $"A Manufacturing Suite feature mostly used for Example Agency",
                        DisplayString = SideSpecificDisplayString("Changed By BestFit Pro"),
                        BackingPropertySetter = isChecked => { _fittingConfigurationFeature.IsChangedByBestFitPro = isChecked; },
                        CheckboxUpdater = (checkbox) => { checkbox.IsChecked = _fittingConfigurationFeature.IsChangedByBestFitPro; }
                    },
                    new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.IsAidInTestMode,
                        DisplayString = SideSpecificDisplayString("Aid In Test Mode"),
                        Tooltip = $"Aid in the middle of Hearing Aid Test -> FOG or Reference Test Gain",
                        BackingPropertySetter = isChecked => { _fittingConfigurationFeature.IsAidInTestMode = isChecked; },
                        CheckboxUpdater = (checkbox) => { checkbox.IsChecked = _fittingConfigurationFeature.IsAidInTestMode; }
                    },
                    new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.InUserTestMode,
                        DisplayString = SideSpecificDisplayString("In User Test Mode"),
                        Tooltip = $"Aid in the middle of Hearing Aid Test -> User Test Gain",
                        BackingPropertySetter = isChecked => { _fittingConfigurationFeature.InUserTestMode = isChecked; },
                        CheckboxUpdater = (checkbox) => { checkbox.IsChecked = _fittingConfigurationFeature.InUserTestMode; }
                    },
                    new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.AllowedToBeReadByAnyZenrovioInspire,
                        DisplayString =
                            FormattableString.Invariant($"Allow {_sideString} To Be Read By Any Zenrovio Inspire"),
                        BackingPropertySetter = isChecked => {  _fittingConfigurationFeature.AllowedToBeReadByAnyZenrovioInspire = isChecked; },
                        CheckboxUpdater = checkbox => { checkbox.IsChecked = _fittingConfigurationFeature.AllowedToBeReadByAnyZenrovioInspire; }
                    },
                    new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.CheckForFittingFormulaConflict,
                        DisplayString = SideSpecificDisplayString("Check For Fitting Formula Conflict"),
                        BackingPropertySetter = isChecked => { _fittingConfigurationFeature.CheckForFittingFormulaConflict = isChecked; },
                        CheckboxUpdater = checkbox => { checkbox.IsChecked = _fittingConfigurationFeature.CheckForFittingFormulaConflict; }
                    },
                     new CheckboxPropertyViewModel
                    {
                        IsEnabled = false,
                        IsChecked = _fittingConfigurationFeature.IsFirmwareUpdateInProgress,
                        DisplayString = SideSpecificDisplayString("Firmware Update In Progress"),
                        CheckboxUpdater = checkbox => { checkbox.IsChecked = _fittingConfigurationFeature.IsFirmwareUpdateInProgress; }
                    },
                    new CheckboxPropertyViewModel(_remoteProgrammingFeature?.IsCloudProgrammingEnabled)
                    {
                        IsEnabled  = _remoteProgrammingFeature?.IsCloudProgrammingEnabled != null,
                        DisplayString = SideSpecificDisplayString("Cloud Programming Enabled"),
                        IsChecked = _remoteProgrammingFeature?.IsCloudProgrammingEnabled?.Position ?? false,
                    },

                };

                // Added only when the feature reported a value at build time; the updater later
                // reads .Value, so it depends on the value staying non-null afterwards.
                if (_fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix.HasValue)
                {
                    _checkboxes.Add(new CheckboxPropertyViewModel
                    {
                        IsChecked = _fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix.Value,
                        DisplayString = SideSpecificDisplayString("First TargetMatch Applied To Memory Six (6)"),
                        BackingPropertySetter = isChecked =>
                        { _fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix = isChecked; },
                        CheckboxUpdater = checkbox =>
                        {
                            // Unwraps the nullable directly, matching the HasValue check that
                            // decided whether this row exists.
                            checkbox.IsChecked = _fittingConfigurationFeature.FirstTargetMatchAppliedToMemorySix.Value;
                        }
                    });
                }

                // Same pattern as the previous row: present only if IsDemoUnit had a value when
                // the collection was first built.
                if (_fittingConfigurationFeature.IsDemoUnit.HasValue)
                {
                    _checkboxes.Add(new CheckboxPropertyViewModel
                    {
                        DisplayString = SideSpecificDisplayString("Demo Unit"),
                        IsChecked = _fittingConfigurationFeature.IsDemoUnit.Value,
                        BackingPropertySetter = isChecked =>
                        { _fittingConfigurationFeature.IsDemoUnit = isChecked; },
                        CheckboxUpdater = checkbox =>
                        { checkbox.IsChecked = _fittingConfigurationFeature.IsDemoUnit.Value; }
                    });
                }

                // Shown only for compatible aids. IsScifAllowed is then read with .Value, so this
                // relies on it being non-null whenever compatibility is FullySupported.
                if (_fittingConfigurationFeature.ScifCompatibility == ScifCompatibility.FullySupported)
                {
                    _checkboxes.Add(new CheckboxPropertyViewModel
                    {
                        DisplayString = SideSpecificDisplayString("SCIF Allowed"),
                        IsChecked = _fittingConfigurationFeature.IsScifAllowed.Value,
                        BackingPropertySetter = isChecked =>
                        {
                            // Writes the new permission first, then reads it back, so the
                            // follow-up disabling of SCIF acts on the value the feature now holds.
                            _fittingConfigurationFeature.IsScifAllowed = isChecked;

                            //If user selects "false" -> Also set IsScifEnabled
                            if (_fittingConfigurationFeature.IsScifAllowed == false)
                                _fittingConfigurationFeature.IsScifEnabled.Position = false;

                            // The caption reflects the requested state; for example, unchecking
                            // gives the side prefix followed by "SCIF Allowed: False".
                            var text = isChecked ? "SCIF Allowed: True" : "SCIF Allowed: False";
                            SimpleCustomWpfMessageBox.Show(
                                caption: SideSpecificDisplayString(text),
                                message: @"Fitting needs to be restarted to take effect!",
                                icon: CustomMessageBoxIcon.Warning);
                        },
                        CheckboxUpdater = checkbox =>
                        {
                            checkbox.IsChecked = _fittingConfigurationFeature.IsScifAllowed.Value;
                        }
                    });
                }

                // These three read-only rows appear only when the acoustic options feature exists,
                // even though their values come from the AMO sub-feature.
                if (_acousticOptionsFeature != null)
                {
                    // Each flag is true only when the sub-feature implements that version's
                    // interface and its own flag is set; a null sub-feature makes all three false.
                    var amoV1DataActive = _amoSubFeature is IAcousticModelOptimizationV1SubFeature v1SubFeature && v1SubFeature.IsMeasuredVentCorrectionEnabled;
                    var amoV2DataActive = _amoSubFeature is IAcousticModelOptimizationV2SubFeature v2SubFeature && v2SubFeature.IsTalnomexBasedAcousticModelingEnabled;
                    var amoV3DataActive = _amoSubFeature is IAcousticModelOptimizationV3SubFeature v3SubFeature && v3SubFeature.IsAutoFitDataInUse;

                    // The updater re-applies the flag captured when the collection was built
                    // rather than reading the sub-feature again, and the row is disabled so the
                    // user cannot change it.
                    _checkboxes.Add(new CheckboxPropertyViewModel(null)
                    {
                        CheckboxUpdater = checkbox => { checkbox.IsChecked = amoV1DataActive; },
                        IsEnabled = false,
                        DisplayString = SideSpecificDisplayString("Is AMO 1.0 measured data in use"),
                        IsChecked = amoV1DataActive
                    });

                    _checkboxes.Add(new CheckboxPropertyViewModel(null)
                    {
                        CheckboxUpdater = checkbox => { checkbox.IsChecked = amoV2DataActive; },
                        IsEnabled = false,
                        DisplayString = SideSpecificDisplayString("Is AMO 2.0 measured data in use"),
                        IsChecked = amoV2DataActive
                    });

                    _checkboxes.Add(new CheckboxPropertyViewModel(null)
                    {
                        CheckboxUpdater = checkbox => { checkbox.IsChecked = amoV3DataActive; },
                        IsEnabled = false,
                        DisplayString = SideSpecificDisplayString("Is AutoFit measured data in use"),
                        IsChecked = amoV3DataActive
                    });
                }

                return _checkboxes;
            }
        }

        public IEnumerable<AdjustmentViewModel> Adjustments
        {
            // Built on first read by PopulateAdjustments and cached; Dispose disposes these only
            // if this getter has already run.
            get { return _adjustments ?? (_adjustments = PopulateAdjustments()); }
        }

        public ObservableCollection<TextBoxPropertyViewModel> TextBoxes
        {
            get
            {
                // Built once and cached like the checkboxes; the AMO flags below are computed
                // separately here, at the time text boxes are first read.
                if (_textBoxes != null) return _textBoxes;

                var amoV1DataActive = _amoSubFeature is IAcousticModelOptimizationV1SubFeature v1SubFeature && v1SubFeature.IsMeasuredVentCorrectionEnabled;
                var amoV2DataActive = _amoSubFeature is IAcousticModelOptimizationV2SubFeature v2SubFeature && v2SubFeature.IsTalnomexBasedAcousticModelingEnabled;
                // The conditional access makes this null unless the sub-feature implements the V2
                // interface.
                var amoV2Index = (_amoSubFeature as IAcousticModelOptimizationV2SubFeature)?.TalnomexBasedAcousticModelingIndex;

                _textBoxes = new ObservableCollection<TextBoxPropertyViewModel>
                {
                    new TextBoxPropertyViewModel
                    {
                        // The acoustic options feature is only dereferenced when amoV1DataActive
                        // is true; otherwise the box shows "N/A".
                        Label = SideSpecificDisplayString("AMO 1.0 Measured Vent:"),
                        ValueString = amoV1DataActive ? _acousticOptionsFeature.ModelingVentForVentOut.ToString() : "N/A",
                        IsReadOnly = true,
                        ValueStringUpdater = viewModel =>
                        {
                            viewModel.ValueString = amoV1DataActive
                                ? _acousticOptionsFeature.ModelingVentForVentOut.ToString()
                                : "N/A";
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("AMO 1.0 Measured Earbud:"),
                        ValueString = amoV1DataActive ? _acousticOptionsFeature.EarbudForVentOut.ToString() : "N/A",
                        IsReadOnly = true,
                        ValueStringUpdater = viewModel =>
                        {
                            viewModel.ValueString = amoV1DataActive
                                ? _acousticOptionsFeature.EarbudForVentOut.ToString()
                                : "N/A";
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("AMO 2.0 Modeling Index:"),
                        ValueString = amoV2DataActive ? amoV2Index.Value.ToString(CultureInfo.InvariantCulture) : "N/A",
                        IsReadOnly = true,
                        ValueStringUpdater = viewModel =>
                        {
                            // The index is read with .Value only when amoV2DataActive is true,
                            // that is when the same sub-feature matched the V2 interface.
                            viewModel.ValueString = amoV2DataActive ? amoV2Index.Value.ToString(CultureInfo.InvariantCulture) : "N/A";
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("Paired Aid Pairing Id:"),
                        ValueString = _fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity.AidPairingId,
                        IsReadOnly = true,
                        ValueStringUpdater = viewModel =>
                        {
                            // Read-only boxes still get an updater so pairing details refresh
                            // after each state change.
                            viewModel.ValueString = _fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity
                                .AidPairingId;
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("Paired BLE Address:"),
                        ValueString =
                            _fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity.BleMacAddress.ToString(
                                ""),
                        IsReadOnly = true,
                        ValueStringUpdater = viewModel =>
                        {
                            viewModel.ValueString = _fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity
                                .BleMacAddress.ToString("");
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("Paired NFMI Address:"),
                        ValueString = FormattableString.Invariant(
                            $"{_fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity.NfmiAddress}"),
                        IsReadOnly = true,
                        ValueStringUpdater = viewModel =>
                        {
                            viewModel.ValueString = FormattableString.Invariant(
                                $"{_fittingConfigurationFeature.WirelessConfiguration.PairedAidIdentity.NfmiAddress}");
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("Hearing Aid Lock Code:"),
                        ValueString = _fittingConfigurationFeature.HearingAidLockCode.ToString(CultureInfo.InvariantCulture),
                        ValueStringUpdater = viewModel =>
                        {
                            // Displayed from the fitting configuration feature, while user edits
                            // go to the device model in the setter below.
                            viewModel.ValueString = _fittingConfigurationFeature.HearingAidLockCode.ToString(CultureInfo.InvariantCulture);
                        },
                        BackingPropertySetter = userInput =>
                        {
                            // Passes the raw user text to the device model without parsing; the
                            // shown value is refreshed from the feature on the next state change.
                            _deviceModel.HearingAidLockCode = userInput;
                        }

                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("Last Fit Time:"),
                        ValueString = _fittingConfigurationFeature.FittingTime.ToString(CultureInfo.InvariantCulture),
                        ValueStringUpdater = viewModel =>
                        {
                            viewModel.ValueString = _fittingConfigurationFeature.FittingTime.ToString(CultureInfo.InvariantCulture);
                        },
                        BackingPropertySetter = userInput =>
                        {
                            // Shown with the invariant culture and parsed back with invariant
                            // format info, so the displayed text can be edited and reparsed; text
                            // that DateTimeOffset.Parse cannot read throws FormatException.
                            _fittingConfigurationFeature.FittingTime = DateTimeOffset.Parse(userInput, DateTimeFormatInfo.InvariantInfo);
                        }
                    },
                    new TextBoxPropertyViewModel
                    {
                        Label = SideSpecificDisplayString("Patient Name:"),
                        ValueString = _patientInformationFeature.PatientName.ToString(CultureInfo.InvariantCulture),
                        ValueStringUpdater = viewModel =>
                        {
                            viewModel.ValueString = _patientInformationFeature.PatientName.ToString(CultureInfo.InvariantCulture);
                        },
                        BackingPropertySetter = userInput =>
                        {
                            // Stores the user's text as the patient name on the patient
                            // information feature.
                            _patientInformationFeature.PatientName = userInput;
                        }
                    }
                };

                return _textBoxes;
            }
        }

        /// <summary>
        /// Label that describes the cros device type combobox
        /// </summary>
        public string CrosDeviceTypeSideLabel
        {
            // Computed once and cached; the side prefix cannot change after construction.
            get { return _crosDeviceTypeSideLabel ?? (_crosDeviceTypeSideLabel = SideSpecificDisplayString("Cros Device Type:")); }
        }

        /// <summary>
        /// Controls enabling of the cros device type combobox.
        /// The combobox is always disabled for BTE styles so this
        /// should be evaluated at view model construction time
        /// </summary>
        public bool IsCrosDeviceTypeEnabled
        {
            get
            {
                // Evaluated on first read only, so later capability changes on the aid are not
                // reflected.
                if (!_isCrosDeviceTypeEnabled.HasValue)
                {
                    // A flag test: with the CROS IP address capability set among others, the AND
                    // leaves just that bit and equals it, giving true; without it the AND yields
                    // zero and the result is false.
                    _isCrosDeviceTypeEnabled = (_hearingAidController.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities & ConnectivityCapabilities.HearingSightCrosIpAddress) == ConnectivityCapabilities.HearingSightCrosIpAddress;
                }

                return _isCrosDeviceTypeEnabled.Value;
            }
        }

        /// <summary>
        /// Options for the CrosDevice combo box
        /// </summary>
        public static IList<string> CrosDeviceTypeOptions
        {
            // Option strings are the enum member names, which the selection setter parses back to
            // the enum.
            get { return LazyInit(ref _crosDeviceTypeOptions, () => Enum.GetNames(typeof(CrosDeviceType))); }
        }

        /// <summary>
        /// Selected CrosDeviceType. 
        /// When this property is set it will send a task to
        /// change the CrosDeviceType on the hearing aid
        /// </summary>
        public string SelectedCrosDeviceType
        {
            // Seeded from the aid's hardware configuration on first read; afterwards the getter
            // returns the stored selection, not a fresh device value.
            get { return _selectedCrosDeviceType ?? (_selectedCrosDeviceType = _hearingAidController.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType.ToString()); }
            set
            {
                // Setting the current value does nothing, so no duplicate conversion task is sent.
                if(_selectedCrosDeviceType != value)
                {
                    _selectedCrosDeviceType = value;
                    CrosDeviceType crosDeviceType;
                    // Case-insensitive parse; the field is already updated before this, so
                    // unparsable text is stored and announced but sends no task.
                    if(Enum.TryParse(value, true, out crosDeviceType))
                    {
                        // The conversion targets the device model's side and is handed to that
                        // device's task runner.
                        var crosConversionTask = new TaskCrosConversion(_deviceModel.Side, crosDeviceType);
                        _deviceModel.CommunicationsManager.TaskRunner.ExecuteTask(crosConversionTask);
                    }
                    // Raised whenever the value changed, whether or not the parse succeeded.
                    OnPropertyChanged(nameof(SelectedCrosDeviceType));
                }
            }
        }

        /// <summary>
        /// Label that describes the fitting progress combobox
        /// </summary>
        public string FittingProgressSideLabel
        {
            // Not cached, unlike the CROS label; the prefix is rebuilt on every read.
            get { return SideSpecificDisplayString("Fitting Progress:"); }
        }

        /// <summary>
        /// Controls enabling of the fitting progress combobox.
        /// </summary>
        public bool IsFittingProgressEnabled
        {
            // Reads the controller's live-fitting flag on each access.
            get { return _hearingAidController.IsLiveFitting; }
        }

        /// <summary>
        /// Options for the fitting progress combo box
        /// </summary>
        public static IList<string> FittingProgressOptions
        {
            get { return LazyInit(ref _fittingProgressOptions, () => Enum.GetNames(typeof(FittingProgress))); }
        }

        /// <summary>
        /// Selected FittingProgress. 
        /// When this property is set it will
        /// change the FittingProgress of the fitting configuration
        /// </summary>
        public string SelectedFittingProgress
        {
            get { return _selectedfittingProgress ?? (_selectedfittingProgress = _fittingConfigurationFeature.FittingProgress.ToString()); }
            set
            {
                // Parse comes first, so text that is not a FittingProgress name leaves both the
                // field and the feature untouched; this overload is case-sensitive, unlike the
                // CROS setter.
                if (Enum.TryParse(value, out FittingProgress fittingProgress) && SetProperty(ref _selectedfittingProgress, value))
                {

                    // Reached only when SetProperty reports a change, so the feature is not
                    // rewritten with the value it already shows.
                    _fittingConfigurationFeature.FittingProgress = fittingProgress;
                }
            }
        }

        public string PatientAgeGroupLabel
        {
            get { return SideSpecificDisplayString("Patient Age Group:"); }
        }

        public static IList<string> PatientAgeGroupOptions
        {
            get { return LazyInit(ref _patientAgeGroupOptions, () => Enum.GetNames(typeof(PatientAgeGroup))); }
        }

        public string SelectedPatientAgeGroup
        {
            // Seeded from the patient information feature on first read and then returned from the
            // field.
            get { return _selectedpatientAgeGroup ?? (_selectedpatientAgeGroup = _patientInformationFeature.PatientAgeGroup.ToString()); }
            set
            {
                // Same guard as SelectedFittingProgress: an unknown name or an unchanged value
                // leaves the feature as it is.
                if (Enum.TryParse(value, out PatientAgeGroup patientAgeGroup) && SetProperty(ref _selectedpatientAgeGroup, value))
                {

                    _patientInformationFeature.PatientAgeGroup = patientAgeGroup;
                }
            }
        }
        #endregion

        #region Methods

        #region Event Handling
        /// <summary>
        /// Order matters: unsubscribing first stops the handler from running updaters on items that
        /// are being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _hearingAidController.FeatureStateChanged -= OnFittingFeatureStateChanged;

            // Reading Checkboxes here builds the collection if it was never requested before being
            // disposed.
            foreach (var checkbox in Checkboxes)
            {
                checkbox.Dispose();
            }

            // Goes through the field rather than the Adjustments getter, so adjustments that were
            // never built are not created just to be disposed.
            if (_adjustments != null)
            {
                foreach (var adjustment in _adjustments)
                {
                    adjustment.Dispose();
                }
            }
        }

        /// <summary>
        /// Refreshes both lazily built collections; the first event also builds them if the view
        /// has not read them yet.
        /// </summary>
        private void OnFittingFeatureStateChanged(object sender, EventArgs args)
        {
            foreach (var checkbox in Checkboxes)
            {
                // The cloud programming row sets no updater, so the null-conditional call skips
                // it.
                checkbox.CheckboxUpdater?.Invoke(checkbox);
            }

            foreach (var textBox in TextBoxes)
            {
                // Every text box sets an updater, including the editable ones, so user edits are
                // replaced by the source value on the next state change.
                textBox.ValueStringUpdater?.Invoke(textBox);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Adds one adjustment view model per available setting, in a fixed order: vent, receiver,
        /// earpiece, earbud, auto acclimation start level, experience level; with neither feature
        /// present the list is empty.
        /// </summary>
        private IEnumerable<AdjustmentViewModel> PopulateAdjustments()
        {
            var viewModels = new List<AdjustmentViewModel>();

            // The conditional access covers a missing acoustic options feature as well as a
            // missing individual adjustment.
            if (_acousticOptionsFeature?.ModelingVent != null)
            {
                viewModels.Add(new AdjustmentViewModel<ModelingVent>(
                    _acousticOptionsFeature.ModelingVent,
                    SideSpecificDisplayString("Selected Vent:")));
            }

            if (_acousticOptionsFeature?.RicReceiverType != null)
            {
                viewModels.Add(new AdjustmentViewModel<RicReceiverType>(
                    _acousticOptionsFeature.RicReceiverType,
                    SideSpecificDisplayString("Selected Receiver:")));
            }

            if (_acousticOptionsFeature?.Earpiece != null)
            {
                viewModels.Add(new AdjustmentViewModel<Earpiece>(
                    _acousticOptionsFeature.Earpiece,
                    SideSpecificDisplayString("Selected Earpiece:")));
            }

            if (_acousticOptionsFeature?.Earbud != null)
            {
                viewModels.Add(new AdjustmentViewModel<Earbud>(
                    _acousticOptionsFeature.Earbud,
                    SideSpecificDisplayString("Selected Earbud:")));
            }

            //For Mega speeches, sprious targets, and any TCD aids checking this value will result in a null reference. 
            if (_gainAcclimationFeature?.AutomaticGainAcclimation?.StartingLevel != null)
            {
                // The generic argument follows the adjustment's value type, here an integer level.
                viewModels.Add(new AdjustmentViewModel<int>(
                    _gainAcclimationFeature.AutomaticGainAcclimation.StartingLevel,
                    SideSpecificDisplayString("Auto Acclimation Start Level:")));
            }
            if (_gainAcclimationFeature?.ManualGainAcclimation?.ExperienceLevel != null)
            {
                viewModels.Add(new AdjustmentViewModel<GainExperience>(
                    _gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel,
                    SideSpecificDisplayString("Experience Manager Level:")));
            }

            // Returned as the concrete list, so the cached Adjustments value is the same set of
            // instances that Dispose later disposes.
            return viewModels;
        }

        /// <summary>
        /// Prefixes the display string with the side of the hearing aid.
        /// </summary>
        private string SideSpecificDisplayString(string displayString)
        {
            // Joins side and text with one space using the invariant culture; with a side text of
            // "Left", "Demo Unit" becomes "Left Demo Unit".
            return FormattableString.Invariant($"{_sideString} {displayString}");
        }

        #endregion

        #endregion
    }
}
