#region RESHARPER SUPPRESSIONS

// ReSharper disable CyclomaticComplexity

#endregion

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Enums;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable;
using ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Builds the content of the device guide's main page for the current fitting. On activation it
    /// reads the instruments' features and the user-control gesture selections, and turns them into
    /// localized instruction texts, level sub-sections, indicator view models, and program and
    /// manual-alert tables. It then assigns each optional section to the first or second page. MEF
    /// creates a new instance per import because of the NonShared policy, but the remote-indicator
    /// flag below is static and is shared by every instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideMainPageViewModel : DeviceGuidePageViewModel, IDeviceGuideMainPageViewModel
    {
        private readonly ConfigurationPanelViewModel _configurationPanelViewModel;
        /// <summary>
        /// Set in the constructor to the LE audio accessories view model when any instrument
        /// supports LE audio accessories, otherwise to the slot-based one. Its
        /// IsRemoteControlPaired is read by the volume, mute, program and accessory-text logic.
        /// When the matching constructor argument is null, no branch assigns it.
        /// </summary>
        private readonly AccessoriesViewModelBase _accessoriesViewModel;
        /// <summary>
        /// Computed once in the constructor; true when any instrument's virtual hearing aid reports
        /// SupportsLEAudioAccessories. Besides choosing the accessories view model, it turns off
        /// the remote-control path for mute and selects the LE rather than the RF remote wording in
        /// BuildAccessoriesText.
        /// </summary>
        private readonly bool _supportsLEAudioAccessories;
        private IndicatorSoundsControlViewModelBase _indicatorSoundsControlViewModel;
        private IndicatorSoundsControlViewModelBase _volumeIndicatorSoundsControlViewModel;
        private VisualIndicatorsControlViewModel _visualIndicatorsControlViewModel;
        /// <summary>
        /// The two translated strings that every built section and text block receives as its
        /// TextToBold list. They are looked up once at construction, and the same list instance is
        /// handed to all sections built later.
        /// </summary>
        private readonly IList<string> _textToBold;
        private readonly IndicatorsViewModel _indicatorsViewModel;
        private bool _isPhoneCompatabilityQRCodeIncluded;
        /// <summary>
        /// Backing field of LevelSections; the instance created in the constructor is cleared and
        /// refilled by BuildLevelsSectionText on each activation rather than replaced.
        /// </summary>
        private ObservableCollection<DeviceGuideSubSectionViewModel> _levelSections;
        /// <summary>
        /// Static, so a value set through SetShowIndicatorsInitiatedFromRemote applies to every
        /// instance of this view model until it is set again. When true, it makes SupportsVolume,
        /// SupportsAccessoryVolume and LevelSectionAvailable return true whatever the gestures are.
        /// </summary>
        static bool _showIndicatorsInitiatedFromRemote;

        /// <summary>
        /// Resolves the accessories source and the style flags from the instruments once, before
        /// any activation. It then seeds PhoneCompatabilityURL, whose setter immediately renders
        /// the QR code bitmap and image source. Instruments comes from the base class context. The
        /// instrument queries here treat a missing collection or hearing aid as "not supported"
        /// rather than failing.
        /// </summary>
        [ImportingConstructor]
        public DeviceGuideMainPageViewModel(IFittingViewModelContext context, 
            ConfigurationPanelViewModel configurationPanelViewModel, 
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel,
            LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, 
            IndicatorsViewModel indicatorsViewModel)
            : base(context)
        {
            _configurationPanelViewModel = configurationPanelViewModel;
            // The `?.Any(...) == true` comparison turns a null instrument collection into false
            // instead of null, and the `?? false` makes an instrument without a virtual hearing
            // aid count as not supporting LE audio.
            _supportsLEAudioAccessories = Instruments?.Any(fi => fi.VirtualHearingAid?.SupportsLEAudioAccessories() ?? false) == true;

            // The two branches are exclusive on _supportsLEAudioAccessories. An LE-capable fitting
            // only ever uses the LE view model and any other fitting only uses the slot-based one;
            // there is no fallback to the other kind when the preferred argument is null.
            if(leAudioAccessoriesViewModel != null && _supportsLEAudioAccessories)
            {
                _accessoriesViewModel = leAudioAccessoriesViewModel;
            }
            else if(slotBasedAccessoriesViewModel != null && !_supportsLEAudioAccessories)
            {
                _accessoriesViewModel = slotBasedAccessoriesViewModel;
            }

            _indicatorsViewModel = indicatorsViewModel;

            // True when at least one instrument's configuration has the Custom product type. It
            // selects the custom-style keys in the tap texts of the accessory-stream, personal
            // voice assistant and tuning assistant builders.
            IsCustomStyle = Instruments?.Any(i => i.VirtualHearingAid?.HearingAidConfiguration?.ProductType == ProductType.Custom) == true;

            // Wired means at least one instrument has known connectivity capabilities that lack
            // BluetoothToMobileDevice; instruments with null capabilities are ignored. Example:
            // left capabilities without the Bluetooth flag and right capabilities with it give
            // IsWired true, and the volume texts then use the "Wire" keys.
            IsWired = Instruments?.Any(i => i.VirtualHearingAid?.HearingAidConfiguration?.ConnectivityCapabilities != null && !i.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothToMobileDevice)) == true;

            _textToBold = new List<string>
            {
                DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_MenuTitleFootnote),
                DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_InTheEarAndCustomDevicesProgramEquals)
            };

            // Created empty here so that LevelSectionAvailable, HasContentToDisplay and
            // OrganizeSections can read it safely before the first activation fills it.
            LevelSections = new ObservableCollection<DeviceGuideSubSectionViewModel>();

            // The relative page name is resolved to a redirect URL and a further query parameter
            // is appended. Assigning the property also generates the QR code bitmap and image
            // source through the setter.
            PhoneCompatabilityURL = GetRedirectUrl("ProFitSmartphoneCompatibility.aspx") + "&ThisDevice=true";
        }

        /// <summary>
        /// Flag for including the phone-compatibility QR code; SetProperty raises change
        /// notification only when the value actually changes.
        /// </summary>
        public bool IsPhoneCompatabilityQRCodeIncluded
        {
            get => _isPhoneCompatabilityQRCodeIncluded;
            set => SetProperty(ref _isPhoneCompatabilityQRCodeIncluded, value);
        }

        /// <summary>
        /// Builds the redirect URL from the given relative page and the display version. The
        /// version is taken from a new VersionNumberProvider on each call, and the URL is composed
        /// by AppConfigSettings.
        /// </summary>
        public string GetRedirectUrl(string relativeUrl)
        {
            return AppConfigSettings.GetInspireRedirectUrlWithParameters(relativeUrl, new VersionNumberProvider().PFSVersionDisplay);
        }

        public ObservableCollection<DeviceGuideSubSectionViewModel> LevelSections
        {
            get => _levelSections;
            set => SetProperty(ref _levelSections, value);
        }

        /// <summary>
        /// True when at least one level sub-section was built, or when the static remote flag is
        /// set even though the list is empty. OrganizeSections uses it to decide whether the first
        /// page already carries content.
        /// </summary>
        public bool LevelSectionAvailable => LevelSections.Any() || _showIndicatorsInitiatedFromRemote;

        /// <summary>
        /// Writes the static flag shared by all instances. It only takes effect on the next
        /// SetActive, because the support checks and the page layout are computed there and are not
        /// re-evaluated when the flag changes.
        /// </summary>
        public static void SetShowIndicatorsInitiatedFromRemote(bool showIndicatorsInitiatedFromRemote)
        {
            _showIndicatorsInitiatedFromRemote = showIndicatorsInitiatedFromRemote;
        }

        /// <summary>
        /// The order matters. Support flags must be computed first, because the builders read
        /// SupportsTruLink, SupportsMyZenrovio and IsCrosFitting. Sections must be built before
        /// OrganizeSections reads LevelSections and CanShowIndicators to assign pages.
        /// </summary>
        protected override void SetActive()
        {
            DetermineSupportedSections();

            BuildSections();

            OrganizeSections();

            base.SetActive();
        }

        /// <summary>
        /// Reverses the activation of the configuration panel done in DetermineSupportedSections,
        /// then lets the base class finish deactivation.
        /// </summary>
        protected override void SetInactive()
        {
            _configurationPanelViewModel.IsActive = false;
            base.SetInactive();
        }

        private void DetermineSupportedSections()
        {
            // CROS detection looks only at the instruments visible from SupportedSide. The result
            // also steers GetNonCrosTransmitterCircuitConfigurationForSide, SupportsBalance, the
            // tinnitus gesture filtering and the low-battery page slot, so it must be set before
            // any section is built.
            IsCrosFitting = Instruments.ViewFrom(SupportedSide).Any(fi => fi.CrosDeviceType.IsPartOfCrosSystem());

            // Make sure the config panels are active because the models are initially disabled
            _configurationPanelViewModel.IsActive = true;

            // The lambda reports Bluetooth-to-mobile support per instrument and returns false for
            // an instrument without a virtual hearing aid. The resulting flag gates the link
            // section text and, through OrganizeSections, the MyZenrovio page slot.
            SupportsTruLink = Instruments.Either((fi, side) =>
            {
                IVirtualHearingAid vha = fi.VirtualHearingAid;
                if (vha == null)
                {
                    return false;
                }
                return vha.IsBluetoothToMobileDevice();
            });

            // MyZenrovio needs three things together: the UI configuration feature switched on,
            // SupportsTruLink already computed above, and an instrument configuration carrying the
            // BluetoothToMobileDevice flag. Because && short-circuits, the instrument scan is
            // skipped when either earlier term is false, which is why SupportsTruLink has to be
            // assigned first.
            SupportsMyZenrovio = ProFit.Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(ProFit.Resources.GlobalResources.UIConfigurationFeature.MyZenrovio) && SupportsTruLink && Instruments.Either((fi, side) =>
                {
                    IVirtualHearingAid vha = fi.VirtualHearingAid;
                    if (vha == null)
                    {
                        return false;
                    }
                    return vha.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(
                        ConnectivityCapabilities.BluetoothToMobileDevice);
                });

            // Reads the auto-sleep adjustment position from the power management feature. A
            // missing hearing aid, feature or adjustment counts as false through the
            // null-conditional chain and `?? false`.
            HasSleepMode = Instruments.Either((fi, side) =>
            {
                return fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.PowerManagement.IPowerManagementFeature>()?.IsAutoSleepEnabled?.Position ?? false;
            });

            // Unlike the checks above, this uses Any over the instruments visible from
            // SupportedSide; a missing feature or adjustment counts as disabled. The flag places
            // both the manage-phone-calls section and the phone-compatibility section in
            // OrganizeSections.
            PhoneCallContextualUIEnabled = Instruments.ViewFrom(SupportedSide).Any(fi =>
            {
                return fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsPhoneCallContextualUIEnabled?.Position ?? false;
            });
        }

        /// <summary>
        /// Builds the sections in a fixed order. Link text comes first, then level sections, so
        /// LevelSections is filled before anything reads it. The program section sets
        /// HasProgramsAndCanChangeThem, the indicators set CanShowIndicators, and the manual alert
        /// sets IsManualAlertSupported; OrganizeSections needs every one of these results.
        /// </summary>
        private void BuildSections()
        {
            BuildNewLinkSectionStrings();

            BuildLevelsSectionText();

            BuildProgramSection();

            // Runs after BuildLevelsSectionText and calls the same Supports checks again, so both
            // results rest on the same gesture selections and flags.
            BuildIndicatorsControlViewModels();

            BuildManualAlertSection();
        }

        /// <summary>
        /// Chooses a page for each optional section. Indicators move to the second page only when
        /// more than four level sections exist. Every other section goes to the second page
        /// whenever the first page already has content, to the first page otherwise, and is
        /// Undefined when its own condition is false. Example: five level sections with indicators
        /// put Indicators on SecondPage, and because level sections exist, Program goes to
        /// SecondPage too.
        /// </summary>
        private void OrganizeSections()
        {
            // With exactly four level sections, hasPages is false and the indicators stay on the
            // first page; five or more push them to the second page.
            var hasPages = LevelSections.Count > 4;
            // The nested conditional reads as `CanShowIndicators ? (hasPages ? Second : First) :
            // Undefined`, and the lines below follow the same shape with hasPageContent.
            IndicatorsSectionPage = CanShowIndicators ? hasPages ? DeviceGuidePage.SecondPage : DeviceGuidePage.FirstPage : DeviceGuidePage.Undefined;

            // Indicators count as first-page content only when they were actually placed there.
            // Example: no level sections, no remote flag and no manual alert, with indicators on
            // FirstPage, still gives hasPageContent true, so a program section goes to SecondPage.
            var hasPageContent = LevelSectionAvailable || IsManualAlertSupported || IndicatorsSectionPage == DeviceGuidePage.FirstPage;

            ProgramSectionPage = HasProgramsAndCanChangeThem ? hasPageContent ? DeviceGuidePage.SecondPage : DeviceGuidePage.FirstPage : DeviceGuidePage.Undefined;

            LowBatterySectionPage = IsCrosFitting ? hasPageContent ? DeviceGuidePage.SecondPage : DeviceGuidePage.FirstPage  : DeviceGuidePage.Undefined;

            // Operator precedence makes the condition `(SupportsMyZenrovio || SupportsTruLink)`.
            // SupportsMyZenrovio can only be true when SupportsTruLink is, so in practice this
            // slot follows SupportsTruLink.
            MyZenrovioSectionPage = SupportsMyZenrovio || SupportsTruLink ? hasPageContent ? DeviceGuidePage.SecondPage : DeviceGuidePage.FirstPage : DeviceGuidePage.Undefined;

            // Both phone sections share the same condition and placement and so always land on the
            // same page. As a result, HasContentForSecondPage, which checks only
            // ManagePhoneCallsSectionPage of the two, also covers the phone-compatibility section.
            ManagePhoneCallsSectionPage = PhoneCallContextualUIEnabled ? hasPageContent ? DeviceGuidePage.SecondPage : DeviceGuidePage.FirstPage : DeviceGuidePage.Undefined;
            PhoneCompatibilitySectionPage = PhoneCallContextualUIEnabled ? hasPageContent ? DeviceGuidePage.SecondPage : DeviceGuidePage.FirstPage : DeviceGuidePage.Undefined;
        }

        /// <summary>
        /// The page properties below are written only by OrganizeSections on activation. Undefined
        /// means the section's condition was false for this fitting.
        /// </summary>
        public DeviceGuidePage IndicatorsSectionPage
        {
            get => _indicatorsSectionPage;
            set => SetProperty(ref _indicatorsSectionPage, value);
        }

        public DeviceGuidePage ProgramSectionPage
        {
            get => _programSectionPage;
            set => SetProperty(ref _programSectionPage, value);
        }

        public DeviceGuidePage LowBatterySectionPage
        {
            get => _lowBatterySectionPage;
            set => SetProperty(ref _lowBatterySectionPage, value);
        }

        public DeviceGuidePage MyZenrovioSectionPage
        {
            get => _myZenrovioSectionPage;
            set => SetProperty(ref _myZenrovioSectionPage, value);
        }

        public DeviceGuidePage ManagePhoneCallsSectionPage
        {
            get => _managePhoneCallsSectionPage;
            set => SetProperty(ref _managePhoneCallsSectionPage, value);
        }

        public DeviceGuidePage PhoneCompatibilitySectionPage
        {
            get => _phoneCompatibilitySectionPage;
            set => SetProperty(ref _phoneCompatibilitySectionPage, value);
        }

        /// <summary>
        /// The lambda compares each instrument's physical switch type and returns false for an
        /// instrument without a virtual hearing aid. The binaural text builders for power off,
        /// accessory volume, tuning assistant and offline mode use this instead of a single side's
        /// configuration, so a matching switch on one side selects the wording.
        /// </summary>
        private bool AnySideHasPhysicalUserControlSwitch(SwitchType switchType)
        {
            return Instruments.Either((fi, side) =>
           {
               var vha = fi.VirtualHearingAid;
               if (vha == null)
               {
                   return false;
               }
               return vha.HearingAidConfiguration.CircuitConfiguration.SwitchType == switchType;
           });
        }

        /// <summary>
        /// Picks the instrument whose circuit configuration decides the switch wording. In a CROS
        /// fitting, it uses the side whose CROS device type is Receiver whatever side is asked.
        /// Otherwise Binaural maps to Left, and Left and Right map to themselves. Example: a
        /// binaural descriptor in a normal fitting reads the left instrument; a right-side
        /// descriptor with a left receiver in CROS also reads the left instrument.
        /// </summary>
        private CircuitConfiguration GetNonCrosTransmitterCircuitConfigurationForSide(FittingSide side)
        {
            FittingSide fittingSide = IsCrosFitting ? Instruments.GetTrueSide(fi => fi.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.Receiver) : side == FittingSide.Binaural ? FittingSide.Left : side;
            return Instruments[fittingSide].VirtualHearingAid.HearingAidConfiguration.CircuitConfiguration;
        }

        /// <summary>
        /// Returns SelectionManager's right list for Side.Right and its left list for any other
        /// value. A null manager or list yields an empty sequence, so callers can filter with Where
        /// without null checks.
        /// </summary>
        private IEnumerable<IGestureViewModel> GetGestures(Side side)
        {
            IEnumerable<IGestureViewModel> gestures;
            if (side == Side.Right)
            {
                gestures = SelectionManager?.RightGestures;
            }
            else
            {
                gestures = SelectionManager?.LeftGestures;
            }

            return gestures ?? Enumerable.Empty<IGestureViewModel>();
        }

        /// <summary>
        /// Each of the three indicator setters writes CanShowIndicators from its own value, so the
        /// value assigned last decides the flag. BuildIndicatorsControlViewModels assigns only
        /// non-null instances, so after it runs the flag is true if any indicator view model was
        /// created, and otherwise keeps its previous value.
        /// </summary>
        public IndicatorSoundsControlViewModelBase IndicatorSoundsControlViewModel
        {
            get { return _indicatorSoundsControlViewModel; }
            set { 
                SetProperty(ref _indicatorSoundsControlViewModel, value);
                CanShowIndicators = value != null;
            }
        }

        public IndicatorSoundsControlViewModelBase VolumeOnlyIndicatorSoundsControlViewModel
        {
            get { return _volumeIndicatorSoundsControlViewModel; }
            set { 
                SetProperty(ref _volumeIndicatorSoundsControlViewModel, value);
                CanShowIndicators = value != null;
            }
        }

        public VisualIndicatorsControlViewModel VisualIndicatorsControlViewModel
        {
            get { return _visualIndicatorsControlViewModel; }
            set
            {
                SetProperty(ref _visualIndicatorsControlViewModel, value);
                CanShowIndicators = value != null;
            }
        }

        /// <summary>
        /// Read by OrganizeSections and HasContentToDisplay. It is written only by the three
        /// indicator view model setters above.
        /// </summary>
        public bool CanShowIndicators
        {
            get => _canShowIndicators;
            set => SetProperty(ref _canShowIndicators, value);
        }

        public bool SplitIndicators
        {
            get => _SplitIndicators;
            set => SetProperty(ref _SplitIndicators, value);
        }

        /// <summary>
        /// Backed by _isCustomOrInTheEar and set once in the constructor from the instruments'
        /// product types.
        /// </summary>
        public bool IsCustomStyle
        {
            get => _isCustomOrInTheEar;
            protected set => SetProperty(ref _isCustomOrInTheEar, value);
        }

        public bool IsWired
        {
            get => _isWired;
            protected set => SetProperty(ref _isWired, value);
        }

        /// <summary>
        /// Taken lazily from the first user-control function of the configuration panel and then
        /// cached. While the panel has no functions it returns null and tries again on the next
        /// read. Once cached it is not refreshed, which is why most callers use `?.` and compare
        /// with `== true`.
        /// </summary>
        private UserControlSelectionManager SelectionManager
        {
            get
            {
                if (_selectionManager == null)
                {
                    FunctionViewModel function = _configurationPanelViewModel.UserControlFunctions.FirstOrDefault();
                    if (function != null)
                    {
                        _selectionManager = function.SelectionManager;
                    }
                }

                return _selectionManager;
            }
        }

        /// <summary>
        /// False when no selection manager is available. When true, the accessory-stream texts use
        /// the broadcast keys.
        /// </summary>
        public bool SupportsBroadcastFunctionality => SelectionManager?.SupportsBroadcastFunctionality == true;

        /// <summary>
        /// Decides whether a volume level section exists. With no touchtone remote on any
        /// instrument, no paired remote and the static flag clear, volume needs the Volume function
        /// type and a volume gesture on the left side, or failing that on the right. Otherwise it
        /// returns true at once. Example: touchtone off, no remote, Volume available, nothing on
        /// the left and a volume gesture on the right gives true.
        /// </summary>
        private bool SupportsVolume()
        {
            // Check if touchtone is supported
            if (!Instruments.Enumerate().Any(x => IsT2Enabled(x.VirtualHearingAid)) && !_accessoriesViewModel.IsRemoteControlPaired && !_showIndicatorsInitiatedFromRemote)
            {
                // The `?. == true` comparison turns a missing selection manager into false. Past
                // this check the cached SelectionManager is non-null, so the direct accesses below
                // are reached only with a manager present.
                if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.Volume) == true)
                {
                    // From one or both of the remote/app
                    if (!SelectionManager.LeftGestures.Any(x => x.SelectedFunction.IsVolumeControl()))
                    {
                        return SelectionManager.RightGestures.Any(x => x.SelectedFunction.IsVolumeControl()); // One side
                    }

                    return true; // Either side
                }

                return false;
            }

            // T2 or a remote is enabled
            return true;
        }

        /// <summary>
        /// Tinnitus first needs a stimulus enabled in some preset on at least one side. After that,
        /// as in SupportsVolume but without the remote checks, a touchtone remote on any instrument
        /// is enough; otherwise a TinnitusLevel gesture on either side is required.
        /// </summary>
        private bool SupportsTinnitus()
        {
            if (!IsTinnitusEnabled(LeftFI) && !IsTinnitusEnabled(RightFI))
            {
                return false;
            }

            // Check if touchtone is supported
            if (!Instruments.Enumerate().Any(x => IsT2Enabled(x.VirtualHearingAid)))
            {
                if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.TinnitusLevel) == true)
                {
                    // From one or both of the remote/app
                    if (!SelectionManager.LeftGestures.Any(x => x.SelectedFunction.IsTinnitusLevelControl()))
                    {
                        return SelectionManager.RightGestures.Any(x => x.SelectedFunction.IsTinnitusLevelControl()); // One side
                    }

                    return true; // Either side
                }

                return false;
            }

            // T2 is enabled
            return true;
        }

        /// <summary>
        /// Balance is offered only in a CROS fitting and only through gestures. There is no
        /// touchtone or remote path, so without the Balance function type and a balance gesture on
        /// some side it returns false.
        /// </summary>
        private bool SupportsBalance()
        {
            if (!IsCrosFitting)
            {
                return false;
            }

            if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.Balance) == true)
            {
                // From one or both of the remote/app
                if (!SelectionManager.LeftGestures.Any(x => x.SelectedFunction.IsBalanceControl()))
                {
                    return SelectionManager.RightGestures.Any(x => x.SelectedFunction.IsBalanceControl()); // One side
                }

                return true; // Either side
            }

            // We can't determine it
            return false;
        }

        /// <summary>
        /// A paired remote counts for mute only in fittings without LE audio accessories; with LE
        /// accessories, mute support depends on touchtone or gestures alone.
        /// </summary>
        private bool RemoteControlSupportsMute()
        {
            return _accessoriesViewModel.IsRemoteControlPaired && !_supportsLEAudioAccessories;
        }

        /// <summary>
        /// Same structure as SupportsVolume, with RemoteControlSupportsMute in place of the plain
        /// pairing check and without the static remote flag.
        /// </summary>
        private bool SupportsMute()
        {
            // Check if touchtone is supported
            if (!Instruments.Enumerate().Any(x => IsT2Enabled(x.VirtualHearingAid)) && !RemoteControlSupportsMute())
            {
                if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.Mute) == true)
                {
                    // From one or both of the remote/app
                    if (!SelectionManager.LeftGestures.Any(x => x.SelectedFunction.IsMuteToggle()))
                    {
                        return SelectionManager.RightGestures.Any(x => x.SelectedFunction.IsMuteToggle()); // One side
                    }

                    return true; // Either side
                }

                return false;
            }

            // T2 or a remote is enabled
            return true;
        }

        /// <summary>
        /// Creates up to three indicator view models. Each sound kind needs both a control path
        /// (its Supports check) and indicators enabled on the device; visual indicators need at
        /// least one instrument exposing the LED adjustment. With none of these present, it returns
        /// before AllVolumeIndicatorsAreSpeech is evaluated and assigns nothing.
        /// </summary>
        private void BuildIndicatorsControlViewModels()
        {
            bool hasVolumeIndicatorsEnabled = SupportsVolume() && IndicatorSoundsControlViewModelBase.DeviceHasVolumeIndicatorsEnabled(Instruments, FittingSide.Binaural);
            bool hasTinnitusIndicatorsEnabled = SupportsTinnitus() && IndicatorSoundsControlViewModelBase.DeviceHasTinnitusIndicatorsEnabled(Instruments, FittingSide.Binaural);
            bool hasBalanceIndicatorsEnabled = SupportsBalance() && IndicatorSoundsControlViewModelBase.DeviceHasBalanceIndicatorsEnabled(Instruments, FittingSide.Binaural);
            // This is a lazy query. It runs again on each Any call and once more when the
            // VisualIndicatorsControlViewModel constructor enumerates it, and it keeps only
            // non-null IsLedEnabled adjustments.
            IEnumerable<IAdjustment<bool>> visualIndicatorAdjustments = Instruments
                .Select(
                    (instrument, side) => instrument?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.IsLedEnabled)
                .Where(x => x != null);

            if (!hasVolumeIndicatorsEnabled && !hasTinnitusIndicatorsEnabled &&
                !hasBalanceIndicatorsEnabled && !visualIndicatorAdjustments.Any())
            {
                return;
            }

            // Volume indicators are split by kind: speech volume gets its own view model, and tone
            // volume joins the combined tone view model. Example: volume with all-speech
            // indicators plus tinnitus gives a speech view model and a tone view model created
            // with volume false, tinnitus true and balance false.
            bool allVolumeIndicatorsAreSpeech = AllVolumeIndicatorsAreSpeech();
            if (hasVolumeIndicatorsEnabled && allVolumeIndicatorsAreSpeech)
            {
                VolumeOnlyIndicatorSoundsControlViewModel = new IndicatorSoundsControlViewModelVolumeSpeech(Instruments);
            }

            if ((hasVolumeIndicatorsEnabled && !allVolumeIndicatorsAreSpeech) || hasTinnitusIndicatorsEnabled || hasBalanceIndicatorsEnabled)
            {
                IndicatorSoundsControlViewModel = new IndicatorSoundsControlViewModelTone(Instruments,
                    hasVolumeIndicatorsEnabled && !allVolumeIndicatorsAreSpeech, hasTinnitusIndicatorsEnabled, hasBalanceIndicatorsEnabled);
            }

            if (visualIndicatorAdjustments.Any())
            {
                VisualIndicatorsControlViewModel = new VisualIndicatorsControlViewModel(ViewModelContext, visualIndicatorAdjustments);
            }
        }

        /// <summary>
        /// True when at least one side has volume indicators enabled and all of that side's volume
        /// indicators are speech. Each side is checked with its own FittingSide converted from the
        /// Either side argument.
        /// </summary>
        private bool AllVolumeIndicatorsAreSpeech()
        {
            return Instruments.Either((fi, side) => IndicatorSoundsControlViewModelBase.DeviceHasVolumeIndicatorsEnabled(Instruments, SideConversions.ToFittingSide(side)) &&
                                                    IndicatorSoundsControlViewModelBase.DeviceHasAllVolumeIndicatorsAsSpeech(Instruments, SideConversions.ToFittingSide(side)));
        }

        /// <summary>
        /// Rebuilds LevelSections in place, in the order volume, tinnitus, balance, mute, power
        /// off, accessory volume, accessory stream, personal voice assistant, tuning assistant and
        /// offline mode. A section is added only when its Supports check passes and its builder
        /// returns non-null text. Clearing first keeps repeated activations from duplicating
        /// entries.
        /// </summary>
        private void BuildLevelsSectionText()
        {
            LevelSections.Clear();

            if (SupportsVolume())
            {
                // The header key depends on whether the selection manager supports the accessory
                // volume function; a missing manager picks the volume-button label.
                var volumeSection = BuildVolumeSection(SelectionManager?.SupportsAccessoryVolumeFunction == true
                        ? DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitLevelMenu_Volume)
                        : DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitLabel_VolumeButton));
                if (volumeSection != null)
                {
                    LevelSections.Add(volumeSection);
                }
            }

            if (SupportsTinnitus())
            {
                var tinnitusSection = BuildTinnitusSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_Tinnitus));
                if (tinnitusSection != null)
                {
                    LevelSections.Add(tinnitusSection);
                }
            }

            if(SupportsBalance())
            {
                DeviceGuideSubSectionViewModel balanceSection = BuildBalanceSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Label_Balance));
                if(balanceSection != null)
                {
                    LevelSections.Add(balanceSection);
                }
            }

            if (SupportsMute())
            {
                var muteSection = BuildMuteSection(DeviceGuideTranslator.GetString(ProFitStringKeys.Label_Mute_Proper));
                if (muteSection != null)
                {
                    LevelSections.Add(muteSection);
                }
            }

            if (SupportsPowerOff())
            {
                var powerOffSection = BuildPowerOffSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Label_PowerOff));
                if (powerOffSection != null)
                {
                    LevelSections.Add(powerOffSection);
                }
            }

            if (SupportsAccessoryVolume())
            {
                DeviceGuideSubSectionViewModel accessoryVolumeSection = BuildAccessoryVolumeSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Label_AccessoryVolume));
                if (accessoryVolumeSection != null)
                {
                    LevelSections.Add(accessoryVolumeSection);
                }
            }

            if (SupportsAccessoryStreaming())
            {
                DeviceGuideSubSectionViewModel accessoryStreamSection = BuildAccessoryStreamSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_GestureType_AccessoryStream));
                if (accessoryStreamSection != null)
                {
                    LevelSections.Add(accessoryStreamSection);
                }
            }

            if (SupportsPersonalVoiceAssistant())
            {
                var personalVoiceAssistantSection = BuildPersonalVoiceAssistantSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitLevelMenu_PersonalVoiceAssistant));
                if (personalVoiceAssistantSection != null)
                {
                    LevelSections.Add(personalVoiceAssistantSection);
                }
            }

            if (SupportsTuningAssistant())
            {
                var tuningAssistantSection = BuildTuningAssistantSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Tuning_TitleMenu));
                if (tuningAssistantSection != null)
                {
                    LevelSections.Add(tuningAssistantSection);
                }
            }

            if (SupportsOfflineMode())
            {
                var offlineModeSection = BuildOfflineModeSection(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_OfflineMode));
                if (offlineModeSection != null)
                {
                    LevelSections.Add(offlineModeSection);
                }
            }
        }

        /// <summary>
        /// True for a CROS fitting, changeable programs, indicators or any level section. It does
        /// not look at the link, manual-alert or phone sections.
        /// </summary>
        public bool HasContentToDisplay()
        {
            return IsCrosFitting || HasProgramsAndCanChangeThem || CanShowIndicators || LevelSections.Any();
        }

        /// <summary>
        /// True when OrganizeSections placed any tracked section on the second page. The
        /// phone-compatibility slot is left out because it always equals
        /// ManagePhoneCallsSectionPage.
        /// </summary>
        public bool HasContentForSecondPage =>  ProgramSectionPage == DeviceGuidePage.SecondPage ||
                LowBatterySectionPage == DeviceGuidePage.SecondPage ||
                MyZenrovioSectionPage == DeviceGuidePage.SecondPage ||
                ManagePhoneCallsSectionPage == DeviceGuidePage.SecondPage ||
                IndicatorsSectionPage == DeviceGuidePage.SecondPage;

        /// <summary>
        /// Merges the right and left gestures into descriptors. Each right gesture becomes Binaural
        /// when some left gesture has the same function (or both are sprinkler functions) and a
        /// similar gesture type (or both are rotate); otherwise it becomes Right. Each left gesture
        /// then becomes Left unless AreGesturesEquivalent matches one of the Binaural descriptors.
        /// Example: right and left rotate on the same volume function give one Binaural descriptor
        /// from the right list.
        /// </summary>
        private IList<UserControlAttributes> BuildListOfGestureDescriptors(
            IEnumerable<IGestureViewModel> rightGestures, IEnumerable<IGestureViewModel> leftGestures)
        {
            IList<UserControlAttributes> descriptors = new List<UserControlAttributes>();

            var bothSplitSidesDescriptors = new List<UserControlAttributes>();
            foreach (IGestureViewModel gesture in rightGestures)
            {
                // leftGestures is enumerated once per right gesture. Callers pass lazy Where
                // queries, so the filter runs again on each pass.
                var bothSides = leftGestures.Any(x => (x.SelectedFunction == gesture.SelectedFunction || (x.SelectedFunction.IsSprinkler() && gesture.SelectedFunction.IsSprinkler())) && (x.GestureType.IsGestureSimilar(gesture.GestureType) || (x.GestureType == UserControlGesture.GestureRotate && gesture.GestureType == UserControlGesture.GestureRotate)));
                var descriptor = new UserControlAttributes
                {
                    Side = bothSides ? FittingSide.Binaural : FittingSide.Right,
                    Function = gesture.SelectedFunction,
                    Gesture = gesture.GestureType
                };
                descriptors.Add(descriptor);
                if (bothSides)
                {
                    bothSplitSidesDescriptors.Add(descriptor);
                }
            }

            foreach (IGestureViewModel gesture in leftGestures)
            {
                var gestureDescriptor = new UserControlAttributes
                {
                    Side = FittingSide.Left,
                    Function = gesture.SelectedFunction,
                    Gesture = gesture.GestureType
                };

                // Only descriptors that became Binaural are kept in this list, so a left gesture
                // is never suppressed by a right-only descriptor.
                if (!bothSplitSidesDescriptors.Exists(x => x.AreGesturesEquivalent(gestureDescriptor)))
                {
                    descriptors.Add(gestureDescriptor);
                }
            }

            return descriptors;
        }

        /// <summary>
        /// Maps each descriptor through the binaural or the one-side delegate according to its
        /// Side, drops null or empty results, and joins the rest with two line breaks, leaving a
        /// blank line between entries. Example: three descriptors whose middle one yields empty
        /// text give "A", a blank line, then "C". No descriptors give an empty string.
        /// </summary>
        private string BuildTextFromUserControlAttributes(IList<UserControlAttributes> descriptors, CreateStringsDelegate oneSideDelegate, CreateStringsDelegate binauralDelegate)
        {
            IEnumerable<string> nonEmptyDescriptors =
                descriptors
                    .Select(
                        d => d.Side == FittingSide.Binaural ? binauralDelegate(d) : oneSideDelegate(d))
                    .Where(d => !string.IsNullOrEmpty(d));

            return string.Join(Environment.NewLine + Environment.NewLine, nonEmptyDescriptors);
        }

        /// <summary>
        /// Returns the given text only when a present right or left device has the touchtone remote
        /// enabled; newLine prefixes two line breaks. Callers pass `sb.Length &gt; 0` from inside
        /// their `sb.Length == 0` branch, so no line breaks are added from these call sites.
        /// </summary>
        private string BuildT2Text(string T2Text, bool newLine)
        {
            var sb = new StringBuilder();

            if ((HasRightDevice && IsT2Enabled(RightFI.VirtualHearingAid)) ||
                (HasLeftDevice && IsT2Enabled(LeftFI.VirtualHearingAid)))
            {
                if (newLine)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                }

                sb.Append(T2Text);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Static and null-tolerant: a null hearing aid, a missing user-controls feature or a
        /// missing adjustment all give false.
        /// </summary>
        private static bool IsT2Enabled(IVirtualHearingAid vha)
        {
            return vha?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled?.Position == true;
        }

        /// <summary>
        /// Collects each side's volume-control gestures and hands the merged descriptors to the
        /// text builder, which returns null when no text results.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildVolumeSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.Volume, Header = name };
            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsVolumeControl());
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsVolumeControl());

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);

            return BuildVolumeSectionStrings(section, descriptors);
        }

        /// <summary>
        /// Gesture text takes precedence. Only when it is empty are the touchtone sentence and then
        /// the remote sentence tried, appended directly after each other. An empty builder after
        /// that returns null, so BuildLevelsSectionText skips the section.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildVolumeSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateVolumeControlStringsForOneSide, CreateVolumeControlStringsForBinaurallyEqualSettings));
            if (sb.Length == 0)
            {
                // T2
                sb.Append(BuildT2Text(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_VolumeT2), (sb.Length > 0)));
                sb.Append(BuildAccessoriesText(UserControlFunctionType.Volume));
            }

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// Text for a gesture bound to one side. Short and extended presses depend on the side's
        /// switch type (MultipleEnd or AlternatingButton) and, for MultipleEnd, on the function;
        /// rotate depends only on wiring. Each key is chosen in wired or wireless form by IsWired
        /// and formatted with the lowercase side name as {0}. Combinations not listed return an
        /// empty string, which the caller drops.
        /// </summary>
        private string CreateVolumeControlStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture.IsShortPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    // Both sprinkler directions map to the same sentence; only the wiring changes
                    // the key.
                    if (userControlAttributes.Function == UserControlFunction.VolumeSprinklerDecrease || userControlAttributes.Function == UserControlFunction.VolumeSprinklerIncrease)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFootswitchesWire),
                                       sideString)
                                   : string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFootswitchesWireless),
                                       sideString);
                    }
                    else if (userControlAttributes.Function == UserControlFunction.VolumeDownUp)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlDownUpWire),
                                       sideString)
                                   : string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_ExtendedIndicator_Footswitch_Sound_Wireless),
                                       sideString);
                    }
                    else if (userControlAttributes.Function == UserControlFunction.VolumeUpDown)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlUpDownWire),
                                       sideString)
                                   : string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_Volume_FUserControl_Sound_Wireless),
                                       sideString);
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = IsWired
                               ? string.Format(CultureInfo.InvariantCulture,
                                   DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlAlternatingWire),
                                   sideString)
                               : string.Format(CultureInfo.InvariantCulture,
                                   DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlAlternatingWireless),
                                   sideString);
                }
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureRotate)
            {
                text = IsWired
                            ? string.Format(CultureInfo.InvariantCulture,
                                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeSprinklerWire),
                                sideString)
                            : string.Format(CultureInfo.InvariantCulture,
                                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeSprinklerWireless),
                                sideString);
            }
            else if (userControlAttributes.Gesture.IsExtendedPress())
            {
                // For extended presses on MultipleEnd, only the sprinkler functions produce text;
                // VolumeUpDown and VolumeDownUp give an empty string here.
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    if (userControlAttributes.Function == UserControlFunction.VolumeSprinklerDecrease || userControlAttributes.Function == UserControlFunction.VolumeSprinklerIncrease)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFootswitchesExtWire),
                                       sideString)
                                   : string.Format(CultureInfo.InvariantCulture,
                                       DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFootswitchesExtWireless),
                                       sideString);
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = IsWired
                               ? string.Format(CultureInfo.InvariantCulture,
                                   DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlAlternatingExt),
                                   sideString)
                               : string.Format(CultureInfo.InvariantCulture,
                                   DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlAlternatingExtWireless),
                                   sideString);
                }
            }

            return text;
        }

        /// <summary>
        /// Binaural wording has no side placeholder, except for the raise/lower functions, whose
        /// keys take two side names. Both directions share one key and swap the arguments:
        /// VolumeRightRaiseLeftLower formats {0}=right and {1}=left, and VolumeLeftRaiseRightLower
        /// formats the reverse. The switch type comes from the left instrument or, in CROS, the
        /// receiver.
        /// </summary>
        private string CreateVolumeControlStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture.IsShortPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    var function = userControlAttributes.Function;
                    if (function == UserControlFunction.VolumeSprinklerIncrease || function == UserControlFunction.VolumeSprinklerDecrease)
                    {
                        text = IsWired
                                   ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFootswitchesWireBinaural)
                                   : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_BinauralVolumeFootswitches);
                    }
                    else if (function == UserControlFunction.VolumeUpDown)
                    {
                        text = IsWired
                                   ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlUpDownWireBinaural)
                                   : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlUpDown);
                    }
                    else if (function == UserControlFunction.VolumeDownUp)
                    {
                        text = IsWired
                                   ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlDownUpWireBinaural)
                                   : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlDownUp);
                    }
                    else if (function == UserControlFunction.VolumeRightRaiseLeftLower)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FollowRightWireBinaural), GetLowercaseSideString(FittingSide.Right), GetLowercaseSideString(FittingSide.Left))
                                   : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FollowRight), GetLowercaseSideString(FittingSide.Right), GetLowercaseSideString(FittingSide.Left));
                    }
                    else if (function == UserControlFunction.VolumeLeftRaiseRightLower)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FollowRightWireBinaural), GetLowercaseSideString(FittingSide.Left), GetLowercaseSideString(FittingSide.Right))
                                   : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FollowRight), GetLowercaseSideString(FittingSide.Left), GetLowercaseSideString(FittingSide.Right));
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = IsWired
                               ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlAlternatingWireBinaural)
                               : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_BinauralVolumeFUserControlAlternating);
                }
            }
            else if (userControlAttributes.Gesture.IsExtendedPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    var function = userControlAttributes.Function;
                    if (function == UserControlFunction.VolumeSprinklerIncrease || function == UserControlFunction.VolumeSprinklerDecrease)
                    {
                        text = IsWired
                                   ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFootswitchesExtWireBinaural)
                                   : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_BinauralVolumeFootswitchesExt);
                    }
                    else if (function == UserControlFunction.VolumeRightRaiseLeftLower)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_GJWireBinaural), GetLowercaseSideString(FittingSide.Right), GetLowercaseSideString(FittingSide.Left))
                                   : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_GJWireless), GetLowercaseSideString(FittingSide.Right), GetLowercaseSideString(FittingSide.Left));
                    }
                    else if (function == UserControlFunction.VolumeLeftRaiseRightLower)
                    {
                        text = IsWired
                                   ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_GJWireBinaural), GetLowercaseSideString(FittingSide.Left), GetLowercaseSideString(FittingSide.Right))
                                   : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_GJWireless), GetLowercaseSideString(FittingSide.Left), GetLowercaseSideString(FittingSide.Right));
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = IsWired
                               ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeFUserControlAlternatingExtWireBinaural)
                               : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_BinauralVolumeFUserControlAlternatingExt);
                }
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureRotate)
            {
                text = IsWired
                            ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_VolumeSprinklerWireBinaural)
                            : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Level_BinauralVolumeSprinkler);
            }

            return text;
        }

        /// <summary>
        /// Asks the instrument's tinnitus manager whether a stimulus is enabled in any preset of
        /// that instrument.
        /// </summary>
        private bool IsTinnitusEnabled(IFittingInstrument fi)
        {
            return fi.TinnitusManager.IsStimulusEnabledInAnyPreset();
        }

        /// <summary>
        /// Returns null when neither side has a tinnitus stimulus enabled. Each side's tinnitus
        /// gestures are then kept when that side's instrument has tinnitus, or when the opposite
        /// instrument has it and either one of these gestures is E2E-selected or the fitting is
        /// CROS. Example: only the left has tinnitus; the right gestures survive if one is
        /// E2E-selected, otherwise only left gestures are listed.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildTinnitusSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.Tinnitus, Header = name };

            var rightDevicePhysicalSwitchIsTinnitusLevel = IsTinnitusEnabled(RightFI);
            var leftDevicePhysicalSwitchIsTinnitusLevel = IsTinnitusEnabled(LeftFI);

            if (!(leftDevicePhysicalSwitchIsTinnitusLevel || rightDevicePhysicalSwitchIsTinnitusLevel))
            {
                return null;
            }

            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsTinnitusLevelControl());
            // Computed from the right-side gestures and combined below with the left instrument's
            // tinnitus flag to decide whether the right gestures are kept.
            var leftDeviceRemoteControlIsTinnitusLevel = rightGestures.Any(x => x.IsE2ESelected) || IsCrosFitting;

            IEnumerable<IGestureViewModel> effectiveRightGestures = (leftDeviceRemoteControlIsTinnitusLevel && leftDevicePhysicalSwitchIsTinnitusLevel) || rightDevicePhysicalSwitchIsTinnitusLevel ?
                rightGestures :
                new List<IGestureViewModel>();

            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsTinnitusLevelControl());
            var rightDeviceRemoteControlIsTinnitusLevel = leftGestures.Any(x => x.IsE2ESelected) || IsCrosFitting;

            IEnumerable<IGestureViewModel> effectiveLeftGestures = (rightDeviceRemoteControlIsTinnitusLevel && rightDevicePhysicalSwitchIsTinnitusLevel) || leftDevicePhysicalSwitchIsTinnitusLevel ?
                leftGestures :
                new List<IGestureViewModel>();

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(effectiveRightGestures, effectiveLeftGestures);
            return BuildTinnitusSectionStrings(section, descriptors);
        }

        /// <summary>
        /// Like the volume builder, but the fallback is only the touchtone sentence; there is no
        /// remote sentence for tinnitus.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildTinnitusSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateTinnitusControlStringsForOneSide, CreateTinnitusControlStringsForBinaurallyEqualSettings));
            if (sb.Length == 0)
            {
                // T2
                sb.Append(BuildT2Text(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_T2_TinnitusLevel), (sb.Length > 0)));
            }

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// Same switch-type and function branching as the one-side volume text, but with one
        /// wording for wired and wireless, each formatted with the side name as {0}.
        /// </summary>
        private string CreateTinnitusControlStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);
            if (userControlAttributes.Gesture.IsShortPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    if (userControlAttributes.Function == UserControlFunction.TinnitusSprinklerDecrease || userControlAttributes.Function == UserControlFunction.TinnitusSprinklerIncrease)
                    {
                        text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Footswitch), sideString);
                    }
                    else if (userControlAttributes.Function == UserControlFunction.TinnitusDownUp)
                    {
                        text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_DownUp), sideString);
                    }
                    else if (userControlAttributes.Function == UserControlFunction.TinnitusUpDown)
                    {
                        text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitch_UpDown), sideString);
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitch_Alternating), sideString);
                }
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureRotate)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Sprinkler), sideString);
            }
            else if (userControlAttributes.Gesture.IsExtendedPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    if (userControlAttributes.Function == UserControlFunction.TinnitusSprinklerDecrease || userControlAttributes.Function == UserControlFunction.TinnitusSprinklerIncrease)
                    {
                        text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Footswitch_Press), sideString);
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Alternation), sideString);
                }
            }

            return text;
        }

        /// <summary>
        /// Binaural tinnitus text matches the exact values GestureShortPress, GestureExtendedPress
        /// and GestureRotate rather than the IsShortPress and IsExtendedPress helpers, so other
        /// gesture values yield empty text. UpDown and DownUp share one sentence, and the
        /// raise/lower pair shares a key with swapped side arguments.
        /// </summary>
        private string CreateTinnitusControlStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture == UserControlGesture.GestureShortPress)
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    var function = userControlAttributes.Function;
                    if (function == UserControlFunction.TinnitusSprinklerDecrease || function == UserControlFunction.TinnitusSprinklerIncrease)
                    {
                        text =
                            DeviceGuideTranslator.GetString(
                                ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Footswitch_Bin);
                    }
                    else if (function == UserControlFunction.TinnitusUpDown || function == UserControlFunction.TinnitusDownUp)
                    {
                        text =
                            DeviceGuideTranslator.GetString(
                                ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_UpDown);
                    }
                    else if (function == UserControlFunction.TinnitusRightRaiseLeftLower)
                    {
                        text =
                            string.Format(
                                CultureInfo.InvariantCulture, 
                                DeviceGuideTranslator.GetString(
                                    ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_GJ),
                                GetLowercaseSideString(FittingSide.Right),
                                GetLowercaseSideString(FittingSide.Left));
                    }
                    else if (function == UserControlFunction.TinnitusLeftRaiseRightLower)
                    {
                        text =
                            string.Format(
                                CultureInfo.InvariantCulture,
                                DeviceGuideTranslator.GetString(
                                    ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_GJ),
                                GetLowercaseSideString(FittingSide.Left),
                                GetLowercaseSideString(FittingSide.Right));
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text =
                        DeviceGuideTranslator.GetString(
                            ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitch_Alternating_Bin);
                }
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress)
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    var function = userControlAttributes.Function;
                    if (function == UserControlFunction.TinnitusSprinklerIncrease || function == UserControlFunction.TinnitusSprinklerDecrease)
                    {
                        text =
                            DeviceGuideTranslator.GetString(
                                ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Footswitch_Press_Ext);
                    }
                    else if (function == UserControlFunction.TinnitusRightRaiseLeftLower)
                    {
                        text =
                            string.Format(
                                CultureInfo.InvariantCulture,
                                DeviceGuideTranslator.GetString(
                                    ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Footswitch_Press_Ext_GJ), 
                                GetLowercaseSideString(FittingSide.Right),
                                GetLowercaseSideString(FittingSide.Left));
                    }
                    else if (function == UserControlFunction.TinnitusLeftRaiseRightLower)
                    {
                        text =
                            string.Format(
                                CultureInfo.InvariantCulture,
                                DeviceGuideTranslator.GetString(
                                    ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Footswitch_Press_Ext_GJ), 
                                GetLowercaseSideString(FittingSide.Left),
                                GetLowercaseSideString(FittingSide.Right));
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text =
                        DeviceGuideTranslator.GetString(
                            ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Alternation_Bin);
                }
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureRotate)
            {
                text =
                    DeviceGuideTranslator.GetString(
                        ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_Sprinkler_Bin);
            }

            return text;
        }

        /// <summary>
        /// Collects each side's balance gestures. Balance has no touchtone or remote fallback, so a
        /// null result means no gesture produced text.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildBalanceSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.Balance, Header = name };

            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsBalanceControl());
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsBalanceControl());

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);
            return BuildBalanceSectionStrings(section, descriptors);
        }

        private DeviceGuideSubSectionViewModel BuildBalanceSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateBalanceControlStringsForOneSide, CreateBalanceControlStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// BalanceSprinkler texts are formatted with the side name. A BalanceBinaural function
        /// reaching the one-side path gets the unformatted binaural sentence instead.
        /// </summary>
        private string CreateBalanceControlStringsForOneSide(UserControlAttributes controlAttributes)
        {
            var sideString = GetLowercaseSideString(controlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);

            if (controlAttributes.Gesture.IsShortPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    if (controlAttributes.Function == UserControlFunction.BalanceSprinkler)
                    {
                        text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_Footswitch), sideString);
                    }
                    else if (controlAttributes.Function == UserControlFunction.BalanceBinaural)
                    {
                        text = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_Bin);
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FootswitchAlternating), sideString);
                }
            }
            else if (controlAttributes.Gesture.IsExtendedPress())
            {
                if (circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
                {
                    if (controlAttributes.Function == UserControlFunction.BalanceSprinkler)
                    {
                        text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_FootswitchPress), sideString);
                    }
                }
                else if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FootswitchesAlternation), sideString);
                }
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureRotate)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FootswitchesFootswitch), sideString);
            }

            return text;
        }

        /// <summary>
        /// The MultipleEnd cases are tested first and match only the exact short and extended
        /// presses. The later branches accept the transmitter variants but produce text only on
        /// AlternatingButton. Example: GestureShortPressTransmitter on a MultipleEnd switch enters
        /// the short-press branch, fails the AlternatingButton test and returns empty.
        /// </summary>
        private string CreateBalanceControlStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);
            if (controlAttributes.Gesture == UserControlGesture.GestureShortPress && 
                circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_Bin);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && 
                     circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Footswitches_Press_Bin);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_FootswitchAlternating_Bin);
                }
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Tinnitus_Footswitches_FootswitchPress_Bin);
                }
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureRotate)
            {
                text = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_BalanceControl_Sprinkler_Bin);
            }

            return text;
        }

        /// <summary>
        /// Mute gestures are matched by equality with UserControlFunction.Mute rather than by a
        /// helper predicate.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildMuteSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.Mute, Header = name };

            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction == UserControlFunction.Mute);
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction == UserControlFunction.Mute);

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);
            return BuildMuteSectionStrings(section, descriptors);
        }

        /// <summary>
        /// Falls back to the touchtone mute sentence and then to the remote mute sentence when no
        /// gesture text exists, and returns null if all three are empty.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildMuteSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateMuteControlStringsForOneSide, CreateMuteStringsForBinaurallyEqualSettings));
            if (sb.Length == 0)
            {
                // T2
                sb.Append(BuildT2Text(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Mute_T2), (sb.Length > 0)));
                sb.Append(BuildAccessoriesText(UserControlFunctionType.Mute));
            }

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// Only extended presses describe mute. MultipleEnd accepts only the exact
        /// GestureExtendedPress, while AlternatingButton also accepts the transmitter variant;
        /// short presses give empty text.
        /// </summary>
        private string CreateMuteControlStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Mute_Footswitches_FootswitchesPress), sideString);
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     userControlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Mute_Footswitches_Alternation), sideString);
                }
            }

            return text;
        }

        private string CreateMuteStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text =
                    DeviceGuideTranslator.GetString(
                        ProFitStringKeys.DeviceGuideMainPage_Mute_Footswitches_FootswitchesPress_Bin);
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     userControlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text =
                        DeviceGuideTranslator.GetString(
                            ProFitStringKeys.DeviceGuideMainPage_Mute_Footswitches_Alternation_Bin);
                }
            }

            return text;
        }

        private DeviceGuideSubSectionViewModel BuildPowerOffSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.PowerOff, Header = name };

            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction == UserControlFunction.PowerOff);
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction == UserControlFunction.PowerOff);

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);
            return BuildPowerOffSectionStrings(section, descriptors);
        }

        /// <summary>
        /// Power off uses the same delegate for one-side and binaural descriptors, because the side
        /// only changes the prefix key.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildPowerOffSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreatePowerOffControlStrings, CreatePowerOffControlStrings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// Builds "prefix suffix" joined by a space. The switch type comes from
        /// AnySideHasPhysicalUserControlSwitch rather than the descriptor's side, and
        /// AlternatingButton is tested first, so an alternating switch on either side selects that
        /// wording. The side picks the prefix, and Binaural or any other value takes the "both"
        /// prefix.
        /// </summary>
        private string CreatePowerOffControlStrings(UserControlAttributes controlAttributes)
        {
            var prefixString = string.Empty;
            var suffixString = string.Empty;

            var isAlternatingButtonExtendedPressGesture = (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress || controlAttributes.Gesture ==
                                                    UserControlGesture.GestureExtendedPressTransmitter) && AnySideHasPhysicalUserControlSwitch(SwitchType.AlternatingButton);

            var isMultipleEndExtendedPressGesture = (controlAttributes.Gesture ==
                                       UserControlGesture.GestureExtendedPress) && AnySideHasPhysicalUserControlSwitch(SwitchType.MultipleEnd);

            if (isAlternatingButtonExtendedPressGesture)
            {
                switch (controlAttributes.Side)
                {
                    case FittingSide.Right:
                        prefixString = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_PowerOffWhenListeningRight);
                        break;

                    case FittingSide.Left:
                        prefixString = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_PowerOffWhenListeningLeft);
                        break;

                    case FittingSide.Binaural:
                    default:
                        prefixString = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_PowerOffWhenListeningBoth);
                        break;
                }

                suffixString = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_PowerOff_AlternationPress);
            }
            else if (isMultipleEndExtendedPressGesture)
            {
                switch (controlAttributes.Side)
                {
                    case FittingSide.Right:
                        prefixString = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_PowerOffWhenListeningRightFootswitch);
                        break;

                    case FittingSide.Left:
                        prefixString = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_PowerOffWhenListeningLeftFootswitch);
                        break;

                    case FittingSide.Binaural:
                    default:
                        prefixString = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_PowerOffWhenListeningBothFootswitch);
                        break;
                }

                suffixString = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_PowerOff_FootswitchPress);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", prefixString, suffixString);
        }

        /// <summary>
        /// Requires the PowerOff function type to be available and a PowerOff gesture on one of the
        /// sides yielded by `FittingSide.Binaural.GetSingleDormerex2SideIterator()`.
        /// </summary>
        private bool SupportsPowerOff()
        {
            if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.PowerOff) == true)
            {
                var gestures = FittingSide.Binaural.GetSingleDormerex2SideIterator()
                    .SelectMany(side => GetGestures(side));
                return gestures.Any(x => x.SelectedFunction.IsPowerOff());
            }

            return false;
        }

        /// <summary>
        /// Accessory-stream gestures are matched by equality with AccessoryStreamStartStop.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildAccessoryStreamSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.AccessoryStream, Header = name };

            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction == UserControlFunction.AccessoryStreamStartStop);
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction == UserControlFunction.AccessoryStreamStartStop);

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);
            return BuildAccessoryStreamSectionStrings(section, descriptors);
        }

        private DeviceGuideSubSectionViewModel BuildAccessoryStreamSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateAccessoryStreamControlStringsForOneSide, CreateAccessoryStreamStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        /// <summary>
        /// Handles three cases: an extended press on MultipleEnd, an extended or transmitter press
        /// on AlternatingButton, and a tap or transmitter tap. Each uses the broadcast keys when
        /// SupportsBroadcastFunctionality is true. For taps, the key also depends on IsCustomStyle,
        /// and the translation is formatted with the side only when non-empty, so an empty
        /// translation stays empty and is dropped.
        /// </summary>
        private string CreateAccessoryStreamControlStringsForOneSide(UserControlAttributes controlAttributes)
        {
            var sideString = GetLowercaseSideString(controlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);
            ProFitStringKeys keyForGesture;

            if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = SupportsBroadcastFunctionality ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Footswitch_Broadcast), sideString) : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_Footswitch), sideString);
            }
            else if ((controlAttributes.Gesture == UserControlGesture.GestureExtendedPress || controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter) &&
                     circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
            {
                text = SupportsBroadcastFunctionality ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Alternation_Broadcast), sideString) : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches), sideString);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureTap || controlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                if (SupportsBroadcastFunctionality)
                {
                    keyForGesture = IsCustomStyle ? ProFitStringKeys.DeviceGuideMainPage_Accessory_DoubleTap_Custom_Broadcast : ProFitStringKeys.DeviceGuideMainPage_Accessory_DoubleTap_Broadcast;
                }
                else
                {
                    keyForGesture = IsCustomStyle ? ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitch_Connect_on_DoubleTap : ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitch_Connect;
                }

                text = DeviceGuideTranslator.GetString(keyForGesture);
                if (!string.IsNullOrEmpty(text))
                {
                    text = string.Format(CultureInfo.InvariantCulture, text, sideString);
                }
            }

            return text;
        }

        /// <summary>
        /// The binaural counterpart uses the same branch order and broadcast choice, but its
        /// sentences take no side argument, so the tap text is returned unformatted.
        /// </summary>
        private string CreateAccessoryStreamStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);
            ProFitStringKeys keyForGesture;

            if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = SupportsBroadcastFunctionality ? string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_FootswitchesPress_Broadcast)) : string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_FootswitchesPress));
            }
            else if ((controlAttributes.Gesture == UserControlGesture.GestureExtendedPress || controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter) &&
                     circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
            {
                text = SupportsBroadcastFunctionality ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Alternation_Broadcast_Bin) : DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_Alternation);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureTap || controlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                if (SupportsBroadcastFunctionality)
                {
                    keyForGesture = IsCustomStyle ? ProFitStringKeys.DeviceGuideMainPage_Accessory_DoubleTap_Custom_Broadcast_Bin : ProFitStringKeys.DeviceGuideMainPage_Accessory_DoubleTap_Broadcast_Bin;
                }
                else
                {
                    keyForGesture = IsCustomStyle ? ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitch_Connect_on_DoubleTap_Bin : ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitch_Connect_Bin;
                }

                text = DeviceGuideTranslator.GetString(keyForGesture);
            }

            return text;
        }

        /// <summary>
        /// Requires the AccessoryStreamStartStop function type and a gesture on some side that
        /// selects it.
        /// </summary>
        private bool SupportsAccessoryStreaming()
        {
            if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.AccessoryStreamStartStop) == true)
            {
                var gestures = FittingSide.Binaural.GetSingleDormerex2SideIterator()
                    .SelectMany(side => GetGestures(side));
                return gestures.Any(gesture => gesture.SelectedFunction.IsAccessoryStreamStartStop());
            }

            return false;
        }

        private DeviceGuideSubSectionViewModel BuildAccessoryVolumeSection(string name)
        {
            DeviceGuideSubSectionViewModel section = new DeviceGuideSubSectionViewModel { Section = LevelSectionType.AccessoryVolume, Header = name };

            IEnumerable<IGestureViewModel> rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction == UserControlFunction.AccessoryVolume);
            IEnumerable<IGestureViewModel> leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction == UserControlFunction.AccessoryVolume);

            IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);
            return BuildAccessoryVolumeSectionStrings(section, descriptors);
        }

        private DeviceGuideSubSectionViewModel BuildAccessoryVolumeSectionStrings(
            DeviceGuideSubSectionViewModel section,
            IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateAccessoryVolumeControlStringsForOneSide, CreateAccessoryVolumeStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;
            return section;
        }

        private string CreateAccessoryVolumeControlStringsForOneSide(UserControlAttributes controlAttributes)
        {
            var sideString = GetLowercaseSideString(controlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);

            if (controlAttributes.Gesture == UserControlGesture.GestureShortPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Footswitch_Sound), sideString);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Footswitch_Sound_Press), sideString);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Alternation_Sound), sideString);
                }
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideMainPage_Accessory_Footswitches_Alternation_AlternationPress), sideString);
                }
            }

            return text;
        }

        /// <summary>
        /// Binaural accessory-volume text takes the switch type from
        /// AnySideHasPhysicalUserControlSwitch. MultipleEnd is checked first for the exact presses,
        /// then the short or extended presses including transmitter variants produce text only when
        /// an AlternatingButton exists on some side.
        /// </summary>
        private string CreateAccessoryVolumeStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            var text = string.Empty;
            if (controlAttributes.Gesture == UserControlGesture.GestureShortPress && 
                AnySideHasPhysicalUserControlSwitch(SwitchType.MultipleEnd))
            {
                text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_FootswitchDouble);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && 
                     AnySideHasPhysicalUserControlSwitch(SwitchType.MultipleEnd))
            {
                text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_FootswitchPress);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter)
            {
                if (AnySideHasPhysicalUserControlSwitch(SwitchType.AlternatingButton))
                {
                    text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_Alternation_Bin);
                }
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (AnySideHasPhysicalUserControlSwitch(SwitchType.AlternatingButton))
                {
                    text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Accessory_Footswitches_AlternationPress);
                }
            }

            return text;
        }

        /// <summary>
        /// True when the static remote flag is set, whatever the rest says. Otherwise all three
        /// must hold: an instrument visible from SupportedSide has a gesture supporting
        /// AccessoryVolume, the selection manager lists that function type, and some gesture
        /// selects it. supportsFittingInstrument is computed before the flag is consulted.
        /// </summary>
        private bool SupportsAccessoryVolume()
        {
            var supportsFittingInstrument = Instruments.ViewFrom(SupportedSide).Any(fi => fi.VirtualHearingAid.GetComponent<IUserControlsFeature>().Gestures.Values.Any(gesture => gesture.Supports(UserControlFunctionType.AccessoryVolume)));

            var gestures = FittingSide.Binaural.GetSingleDormerex2SideIterator()
                .SelectMany(side => GetGestures(side));
            return (SelectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.AccessoryVolume) == true
                    && gestures.Any(gesture => gesture.SelectedFunction.IsAccessoryVolume()) && supportsFittingInstrument)
                || _showIndicatorsInitiatedFromRemote;
        }

        /// <summary>
        /// Requires the PersonalVoiceAssistant function type and a gesture on some side that
        /// selects it.
        /// </summary>
        private bool SupportsPersonalVoiceAssistant()
        {
            if (SelectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.PersonalVoiceAssistant) == true)
            {
                var gestures = FittingSide.Binaural.GetSingleDormerex2SideIterator()
                                             .SelectMany(side => GetGestures(side));
                return gestures.Any(gesture => gesture.SelectedFunction.IsPersonalVoiceAssistant());
            }

            return false;
        }

        /// <summary>
        /// The local function keeps the personal voice assistant filter in one place for both
        /// sides.
        /// </summary>
        private DeviceGuideSubSectionViewModel BuildPersonalVoiceAssistantSection(string name)
        {
            IEnumerable<IGestureViewModel> getPersonalVoiceAssistantControls(Side side)
            {
                return GetGestures(side)
                        .Where(gesture => gesture.SelectedFunction.IsPersonalVoiceAssistant());
            }

            var section = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.PersonalVoiceAssistant,
                Header = name
            };

            var descriptors = BuildListOfGestureDescriptors(getPersonalVoiceAssistantControls(Side.Right), getPersonalVoiceAssistantControls(Side.Left));
            return BuildPersonalVoiceAssistantSectionStrings(section, descriptors);
        }

        private DeviceGuideSubSectionViewModel BuildPersonalVoiceAssistantSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreatePersonalVoiceAssistantStringsForOneSide, CreatePersonalVoiceAssistantStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;

            return section;
        }

        /// <summary>
        /// Only taps and transmitter taps produce text. IsCustomStyle picks the key, and the side
        /// is inserted only when the translation is non-empty; the binaural variant below builds
        /// the same text.
        /// </summary>
        private string CreatePersonalVoiceAssistantStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;

            if (userControlAttributes.Gesture == UserControlGesture.GestureTap || userControlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                ProFitStringKeys keyForGesture = IsCustomStyle ? ProFitStringKeys.ProFitDeviceGuide_Level_PVAFRemote : ProFitStringKeys.ProFitDeviceGuide_Level_PVAFRemote_CIC;
                text = DeviceGuideTranslator.GetString(keyForGesture);
                if (!string.IsNullOrEmpty(text))
                {
                    text = string.Format(CultureInfo.InvariantCulture, text, sideString);
                }
            }

            return text;
        }

        private string CreatePersonalVoiceAssistantStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;

            if (userControlAttributes.Gesture == UserControlGesture.GestureTap || userControlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                ProFitStringKeys keyForGesture = IsCustomStyle ? ProFitStringKeys.ProFitDeviceGuide_Level_PVAFRemote : ProFitStringKeys.ProFitDeviceGuide_Level_PVAFRemote_CIC;
                text = DeviceGuideTranslator.GetString(keyForGesture);
                if (!string.IsNullOrEmpty(text))
                {
                    text = string.Format(CultureInfo.InvariantCulture, text, sideString);
                }
            }

            return text;
        }

        private bool SupportsTuningAssistant()
        {
            if (SelectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.AdaptiveTuningAssistant) == true)
            {
                var gestures = FittingSide.Binaural.GetSingleDormerex2SideIterator()
                                             .SelectMany(side => GetGestures(side));
                return gestures.Any(gesture => gesture.SelectedFunction.IsAdaptiveTuningAssistant());
            }

            return false;
        }

        private DeviceGuideSubSectionViewModel BuildTuningAssistantSection(string name)
        {
            IEnumerable<IGestureViewModel> getTuningAssistantControls(Side side)
            {
                return GetGestures(side)
                        .Where(gesture => gesture.SelectedFunction.IsAdaptiveTuningAssistant());
            }

            var section = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.TuningAssistant,
                Header = name
            };

            var descriptors = BuildListOfGestureDescriptors(getTuningAssistantControls(Side.Right), getTuningAssistantControls(Side.Left));
            return BuildTuningAssistantSectionStrings(section, descriptors);
        }

        private DeviceGuideSubSectionViewModel BuildTuningAssistantSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateTuningAssistantStringsForOneSide, CreateTuningAssistantStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;

            return section;
        }

        /// <summary>
        /// Argument order differs by gesture. A tap formats the tuning title as {0} and the side as
        /// {1}. A short press on MultipleEnd, or a short or transmitter press on AlternatingButton,
        /// formats the side as {0} and the title as {1}.
        /// </summary>
        private string CreateTuningAssistantStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture == UserControlGesture.GestureTap || userControlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                ProFitStringKeys keyForGesture = IsCustomStyle ? ProFitStringKeys.ProFitDeviceGuide_Level_TAFRemote : ProFitStringKeys.ProFitDeviceGuide_Level_TAFRemote_CIC;
                text = DeviceGuideTranslator.GetString(keyForGesture);
                if (!string.IsNullOrEmpty(text))
                {
                    text = string.Format(CultureInfo.InvariantCulture, text, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Tuning_TitleMenu), sideString);
                }
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureShortPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressOpenCloseTAF_Footswitch), sideString, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Tuning_TitleMenu));
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                     userControlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressOpenCloseTAF_Alternation), sideString, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Tuning_TitleMenu));
                }
            }

            return text;
        }

        /// <summary>
        /// Selects a nullable key. A tap picks the custom or BTE key. An exact short press with a
        /// MultipleEnd switch on any side picks the remote variant only when Both instruments
        /// support the traditional RF remote. A short or transmitter press with an
        /// AlternatingButton on any side picks the alternating key. No key leaves the text empty.
        /// </summary>
        private string CreateTuningAssistantStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            var text = string.Empty;

            ProFitStringKeys? keyForGesture = null;
            if (userControlAttributes.Gesture == UserControlGesture.GestureTap || userControlAttributes.Gesture == UserControlGesture.GestureTapTransmitter)
            {
                keyForGesture = IsCustomStyle ? ProFitStringKeys.ProFitLevel_Swipe_TAFRemote_Custom : ProFitStringKeys.ProFitLevel_Swipe_TAFRemote_BTE;
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureShortPress && AnySideHasPhysicalUserControlSwitch(SwitchType.MultipleEnd))
            {
                keyForGesture = Instruments.Both((fi, side) => fi.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.SupportsTraditionalRFRemote)) ? 
                    ProFitStringKeys.ProFitLevel_Swipe_TAF_Remote_Footswitch :
                    ProFitStringKeys.ProFitLevel_Swipe_TAF_Footswitch;
            }
            else
            {
                if ((userControlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                    userControlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter) &&
                    AnySideHasPhysicalUserControlSwitch(SwitchType.AlternatingButton))
                {
                    keyForGesture = ProFitStringKeys.ProFitLevel_Swipe_TAFRemowith_Footswitch_Alternation;
                }
            }

            if (keyForGesture != null)
            {
                // The assignment inside the condition stores the translation in text, so an empty
                // translation is returned as is, and a non-empty one gets the tuning title as {0}.
                if (!string.IsNullOrEmpty(text = DeviceGuideTranslator.GetString(keyForGesture.Value)))
                {
                    text = string.Format(CultureInfo.InvariantCulture, text, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Tuning_TitleMenu));
                }
            }

            return text;
        }

        /// <summary>
        /// Requires the OfflineMode function type and a gesture on some side that selects it.
        /// </summary>
        private bool SupportsOfflineMode()
        {
            if (SelectionManager?.Functions.Any(function => function.FunctionType == UserControlFunctionType.OfflineMode) == true)
            {
                var gestures = FittingSide.Binaural.GetSingleDormerex2SideIterator()
                                             .SelectMany(side => GetGestures(side));
                return gestures.Any(gesture => gesture.SelectedFunction.IsOfflineMode());
            }

            return false;
        }

        private DeviceGuideSubSectionViewModel BuildOfflineModeSection(string name)
        {
            IEnumerable<IGestureViewModel> getOfflineModeControls(Side side)
            {
                return GetGestures(side)
                        .Where(gesture => gesture.SelectedFunction.IsOfflineMode());
            }

            var section = new DeviceGuideSubSectionViewModel
            {
                Section = LevelSectionType.OfflineMode,
                Header = name
            };

            var descriptors = BuildListOfGestureDescriptors(getOfflineModeControls(Side.Right), getOfflineModeControls(Side.Left));
            return BuildOfflineModeSectionStrings(section, descriptors);
        }

        private DeviceGuideSubSectionViewModel BuildOfflineModeSectionStrings(DeviceGuideSubSectionViewModel section, IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateOfflineModeStringsForOneSide, CreateOfflineModeStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                return null;
            }

            section.Text = sb.ToString();
            section.TextToBold = _textToBold;

            return section;
        }

        /// <summary>
        /// Only extended presses produce text, formatted with the side as {0} and the offline-mode
        /// title as {1}. MultipleEnd accepts the exact extended press, and AlternatingButton also
        /// accepts the transmitter variant.
        /// </summary>
        private string CreateOfflineModeStringsForOneSide(UserControlAttributes userControlAttributes)
        {
            var sideString = GetLowercaseSideString(userControlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(userControlAttributes.Side);

            if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressOpenClosePhone_Footswitch), sideString, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_OfflineMode));
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     userControlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_OpenCloseOfflineMode_AlternatingFootswitch), sideString, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_OfflineMode));
                }
            }

            return text;
        }

        /// <summary>
        /// Same key selection pattern as the tuning binaural text, with the switch type taken from
        /// any side and the offline-mode title inserted as {0}.
        /// </summary>
        private string CreateOfflineModeStringsForBinaurallyEqualSettings(UserControlAttributes userControlAttributes)
        {
            var text = string.Empty;
            ProFitStringKeys? keyForGesture = null;

            if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress && AnySideHasPhysicalUserControlSwitch(SwitchType.MultipleEnd))
            {
                keyForGesture = ProFitStringKeys.ProFit_Level_OpenCloseOfflineMode_Footswitch_Bi;
            }
            else if (userControlAttributes.Gesture == UserControlGesture.GestureExtendedPress || userControlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (AnySideHasPhysicalUserControlSwitch(SwitchType.AlternatingButton))
                {
                    keyForGesture = ProFitStringKeys.ProFit_Level_OpenCloseOfflineMode_AlternatingFootswitch_Bi;
                }
            }

            if (keyForGesture != null)
            {
                if (!string.IsNullOrEmpty(text = DeviceGuideTranslator.GetString(keyForGesture.Value)))
                {
                    text = string.Format(CultureInfo.InvariantCulture, text, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_OfflineMode));
                }
            }

            return text;
        }

        /// <summary>
        /// Runs only when SupportsTruLink is true; otherwise the header, text and token properties
        /// keep their earlier values. The text is the pairing sentence, then optionally a blank
        /// line and the fall-detection note, then optionally a blank line and the token sentence.
        /// These strings are formatted with CurrentCulture, while the level texts use
        /// InvariantCulture.
        /// </summary>
        private void BuildNewLinkSectionStrings()
        {
            if (SupportsTruLink)
            {
                StringBuilder sb = new StringBuilder();

                // Select the string depending on the MyZenrovio support. 
                ProFitStringKeys keyForHeader = SupportsMyZenrovio
                                               ? ProFitStringKeys.ProFitDeviceGuide_Add_HealthCoach_Header
                                               : ProFitStringKeys.ProFitDeviceGuide_Add_NewLink_Header;
                TruLinkHeaderText = DeviceGuideTranslator.GetString(keyForHeader);

                ProFitStringKeys keyForPairingText = SupportsMyZenrovio
                                               ? ProFitStringKeys.ProFitDeviceGuide_Add_HealthCoach_AIUnavailable
                                               : ProFitStringKeys.ProFitDeviceGuide_Add_NewLink_AIUnavailable;
                // GetTruLinkDeviceName takes the first instrument visible from SupportedSide, so
                // at least one must be present, since First throws on an empty sequence.
                String pairingText = string.Format(CultureInfo.CurrentCulture,
                    DeviceGuideTranslator.GetString(keyForPairingText),
                    GetTruLinkDeviceName());

                sb.AppendLine(pairingText);
                
                if (IsAutomaticFallDetectionEnabled)
                {
                    sb.AppendLine();
                    sb.AppendLine(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Common_AllKeysDocs_AF));
                }

                String remoteProgrammingToken;
                // RemoteProgrammingTokenAvailable is written on every run, but
                // RemoteProgrammingToken is written only when a token exists. The sentence added
                // here is built from translated strings only; the token value itself is exposed
                // through the separate property.
                RemoteProgrammingTokenAvailable = IsRemoteProgrammingTokenAvailable(out remoteProgrammingToken);
                if (RemoteProgrammingTokenAvailable)
                {
                    sb.AppendLine();
                    sb.AppendLine(string.Format(CultureInfo.CurrentCulture, 
                        DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_RemoteProgrammingToken),
                        DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Add_MyZenrovioTab_RemoteProgrammingToken)));
                    RemoteProgrammingToken = remoteProgrammingToken;
                }

                TruLinkText = sb.ToString();
            }
        }

        /// <summary>
        /// True when the emergency management feature reports fall detection enabled on either
        /// side; a missing hearing aid or feature counts as false.
        /// </summary>
        private bool IsAutomaticFallDetectionEnabled
        {
            get
            {
                return Instruments.Either((fi, side) =>
                {
                    return fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.EmergencyManagement.IEmergencyManagementFeature>()?.IsFallDetectionEnabled.Position ?? false;
                });
            }
        }

        /// <summary>
        /// Prefers the left instrument's cloud token and falls back to the right one only when the
        /// left is null or empty. Example: an empty left token and a non-empty right token return
        /// the right one and true; both empty return false.
        /// </summary>
        private bool IsRemoteProgrammingTokenAvailable(out String remoteProgrammingToken)
        {
            remoteProgrammingToken = LeftFI.CloudInformation?.RemoteProgrammingToken;
            if (String.IsNullOrEmpty(remoteProgrammingToken))
            {
                remoteProgrammingToken = RightFI.CloudInformation?.RemoteProgrammingToken;
            }

            return !string.IsNullOrEmpty(remoteProgrammingToken);
        }

        /// <summary>
        /// Returns the marketed product series from the configuration of the first instrument
        /// visible from SupportedSide.
        /// </summary>
        private string GetTruLinkDeviceName()
        {
            return Instruments.ViewFrom(SupportedSide).First().MarketedHearingAidController.MarketedHearingAidConfigurationKey.GetMarketedConfiguration().GetMarketedProductSeries();
        }

        public bool SupportsMyZenrovio
        {
            get => _supportsMyZenrovio;
            set => SetProperty(ref _supportsMyZenrovio, value);
        }

        public bool SupportsTruLink
        {
            get => _supportsTruLink;
            set => SetProperty(ref _supportsTruLink, value);
        }

        public string TruLinkText
        {
            get => _truLinkText;
            set => SetProperty(ref _truLinkText, value);
        }

        public string TruLinkHeaderText
        {
            get => _truLinkHeaderText;
            set => SetProperty(ref _truLinkHeaderText, value);
        }

        public bool RemoteProgrammingTokenAvailable
        {
            get => _remoteProgrammingTokenAvailable;
            set => SetProperty(ref _remoteProgrammingTokenAvailable, value);
        }

        public string RemoteProgrammingToken
        {
            get => _remoteProgrammingToken;
            set => SetProperty(ref _remoteProgrammingToken, value);
        }

        public bool HasSleepMode
        {
            get => _hasSleepMode;
            set => SetProperty(ref _hasSleepMode, value);
        }

        public bool IsCrosFitting
        {
            get => _isCrosFitting;
            set => SetProperty(ref _isCrosFitting, value);
        }

        public DualStyleTextBlockViewModel ProgramText
        {
            get
            {
                return _programText;
            }
            set
            {
                SetProperty(ref _programText, value);
            }
        }

        /// <summary>
        /// Builds the program text and table, and decides HasProgramsAndCanChangeThem from both a
        /// way to change programs and more than one program to switch between.
        /// </summary>
        private void BuildProgramSection()
        {
            var rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsMemoryChange());
            var leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsMemoryChange());

            var descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);

            // Programs can be changed through a memory-change gesture descriptor, a touchtone
            // remote on any instrument, or a paired remote.
            bool canChangePrograms = (descriptors.Any() || Instruments.Either((fi, side) => IsT2Enabled(fi.VirtualHearingAid)) || _accessoriesViewModel.IsRemoteControlPaired);

            // Either side must have more than one visible preset that is enabled, or a custom
            // preset in rotation. Example: four visible presets with one enabled count 1, which is
            // not enough unless a custom preset is in rotation.
            bool hasPrograms = Instruments.Either((fi, side) =>
                fi.VirtualHearingAid != null && ProFit.Framework.Utils.PresetUtils.GetVisiblePresetIndicesForInstrument(fi.VirtualHearingAid).Count(i =>
                    ProFit.Framework.Utils.PresetUtils.IsPresetEnabled(fi.VirtualHearingAid, i)) > 1) ||
                Instruments.Either((fi, side) => fi.VirtualHearingAid != null && fi.VirtualHearingAid.IsCustomPresetInRotation());

            HasProgramsAndCanChangeThem = (canChangePrograms) && hasPrograms;

            // ProgramText is built even when HasProgramsAndCanChangeThem is false;
            // OrganizeSections then leaves ProgramSectionPage Undefined.
            ProgramText = BuildProgramSectionStrings(descriptors);
            // The base column order is program, environment, indicator. The mobile-app column is
            // appended for MyZenrovio with Bluetooth to mobile, and the CROS column is inserted at
            // index 2 afterwards. Example: a CROS fitting with MyZenrovio gives Program,
            // Environment, CrosMode, Indicator, MobileApp.
            var tableColumnFactory = new List<ProgramTableColumnFactory>
            {
                new DeviceGuideProgramColumnFactory(),
                new DeviceGuideEnvironmentColumnFactory(),
                new DeviceGuideIndictorColumnFactory()
            };

            if (SupportsMyZenrovio)
            {
                if (Instruments.Either((fi, side) => fi.VirtualHearingAid != null && fi.VirtualHearingAid.IsBluetoothToMobileDevice()))
                {
                    tableColumnFactory.Add(new DeviceGuideMobileAppColumnFactory());
                }
            }

            if (Instruments.Either((fi, side) => fi.CrosDeviceType != PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.None))
            {
                tableColumnFactory.Insert(2, new DeviceGuideCrosModeColumnFactory());
            }

            GenericTableViewModel = new GenericTableViewModel(Instruments, tableColumnFactory);
        }

        public GenericTableViewModel GenericTableViewModel
        {
            get { return _genericTableViewModel; }
            set { SetProperty(ref _genericTableViewModel, value); }
        }

        public bool HasProgramsAndCanChangeThem
        {
            get => _hasProgramsAndCanChangeThem;
            set => SetProperty(ref _hasProgramsAndCanChangeThem, value);
        }

        /// <summary>
        /// Uses the gesture text, or the touchtone and remote sentences as a fallback, then appends
        /// the automatic phone text. That text gets one line break in front when anything precedes
        /// it. Unlike the level sections, an empty result still yields a text block.
        /// </summary>
        private DualStyleTextBlockViewModel BuildProgramSectionStrings(IList<UserControlAttributes> descriptors)
        {
            var sb = new StringBuilder();
            sb.Append(BuildTextFromUserControlAttributes(descriptors, CreateProgramStringsForOneSide, CreateProgramStringsForBinaurallyEqualSettings));

            if (sb.Length == 0)
            {
                // T2 or accessory
                sb.Append(BuildT2Text(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_ProgramT2), (sb.Length > 0)));
                sb.Append(BuildAccessoriesText(UserControlFunctionType.Program));
            }

            sb.Append(CreateAutoPhoneAutoCoilText((sb.Length > 0)));

            return new DualStyleTextBlockViewModel(sb.ToString(), _textToBold);
        }

        /// <summary>
        /// Finds the sides whose instruments have an automatic environment among their feature
        /// presets and are not CROS transmitters. None returns empty text. Binaural uses the "both"
        /// sentence, and a single side is formatted into the one-side sentence.
        /// </summary>
        private string CreateAutoPhoneAutoCoilText(bool newLine)
        {
            StringBuilder sb = new StringBuilder();
            FittingSide fittingSide = Instruments.GetTrueSide(fi => fi.VirtualHearingAid != null &&
                                           fi.VirtualHearingAid.GetComponent<IEnvironmentsFeature>().FeaturePresets
                                           .Any(m => m.Environment.Position.IsAutomaticEnvironment) &&
                                           fi.VirtualHearingAid.HearingAidConfiguration.CrosDeviceType !=
                                           PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.Transmitter);

            if (fittingSide != FittingSide.None)
            {
                if (newLine)
                {
                    sb.AppendLine();
                }

                if (fittingSide == FittingSide.Binaural)
                {
                    sb.Append(DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressPhoneAuto_Both));
                }
                else
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressPhoneAuto), GetLowercaseSideString(fittingSide));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Short presses map to the options or change-program sentences and extended presses to the
        /// options or stream sentences. MultipleEnd accepts only the exact presses,
        /// AlternatingButton also the transmitter variants, and the side name is inserted as {0}.
        /// </summary>
        private string CreateProgramStringsForOneSide(UserControlAttributes controlAttributes)
        {
            var sideString = GetLowercaseSideString(controlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);

            if (controlAttributes.Gesture == UserControlGesture.GestureShortPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressOptionsP_Footswitch), sideString);
            }
            else if ((controlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                      controlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter) &&
                     circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressChangeProgram_Switch), sideString);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration.SwitchType == SwitchType.MultipleEnd)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressOptionsP_Switch), sideString);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Level_PressStartStreamP_AlternatingSwitch), sideString);
                }
            }

            return text;
        }

        /// <summary>
        /// Binaural program text follows the same branch order as the one-side builder but with
        /// side-free sentences.
        /// </summary>
        private string CreateProgramStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            var text = string.Empty;
            var circuitConfiguration = GetNonCrosTransmitterCircuitConfigurationForSide(controlAttributes.Side);

            if (controlAttributes.Gesture == UserControlGesture.GestureShortPress && circuitConfiguration
                    .SwitchType == SwitchType.MultipleEnd)
            {
                text =
                    DeviceGuideTranslator.GetString(
                        ProFitStringKeys.ProFitDeviceGuide_T_Level_PressOptionsP_Footswitch);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureShortPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureShortPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_T_Level_PressChangeProgram_Switch);
                }
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress && circuitConfiguration
                         .SwitchType == SwitchType.MultipleEnd)
            {
                text =
                    DeviceGuideTranslator.GetString(
                        ProFitStringKeys.ProFitDeviceGuide_T_Level_PressOptionsP_Switch);
            }
            else if (controlAttributes.Gesture == UserControlGesture.GestureExtendedPress ||
                     controlAttributes.Gesture == UserControlGesture.GestureExtendedPressTransmitter)
            {
                if (circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
                {
                    text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_T_Level_PressStartStreamP_AlternatingSwitch);
                }
            }

            return text;
        }

        /// <summary>
        /// Empty unless a remote is paired. The LE or RF remote phrase is inserted as {0} into the
        /// sentence for Volume, Program or Mute; any other function type returns empty text.
        /// </summary>
        private string BuildAccessoriesText(UserControlFunctionType functionType)
        {
            string text = string.Empty;

            if (_accessoriesViewModel.IsRemoteControlPaired)
            {
                string remoteTypeString = _supportsLEAudioAccessories ? DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_LE_Remote_And_Remote) : DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_RF_Remote_And_Remote);
                switch (functionType)
                {
                    case UserControlFunctionType.Volume:
                        text = string.Format(CultureInfo.CurrentCulture,
                            DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Add_PressButtonVU),
                            remoteTypeString);
                        break;

                    case UserControlFunctionType.Program:
                        text = string.Format(CultureInfo.CurrentCulture,
                            DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_PressButtonP),
                            remoteTypeString);
                        break;

                    case UserControlFunctionType.Mute:
                        text =
                            string.Format(CultureInfo.CurrentCulture,
                                DeviceGuideTranslator.GetString(
                                    ProFitStringKeys.ProFitDeviceGuide_Add_PressButton_Mute), remoteTypeString);
                        break;
                }
            }

            return text;
        }

        public GenericTableViewModel ManualAlertTableViewModel
        {
            get
            {
                return _manualAlertTableViewModel;
            }
            set
            {
                SetProperty(ref _manualAlertTableViewModel, value);
            }
        }

        public bool IsManualAlertSupported
        {
            get => _isManualAlertSupported;
            set => SetProperty(ref _isManualAlertSupported, value);
        }

        public DualStyleTextBlockViewModel ManualAlertText
        {
            get
            {
                return _manualAlertText;
            }
            set
            {
                SetProperty(ref _manualAlertText, value);
            }
        }

        /// <summary>
        /// Builds the manual-alert text and table only when some gesture selects the manual
        /// emergency alert. When none does, only IsManualAlertSupported is updated and the previous
        /// text and table stay as they were.
        /// </summary>
        private void BuildManualAlertSection()
        {
            var rightGestures = GetGestures(Side.Right).Where(x => x.SelectedFunction.IsManualEmergencyAlert());
            var leftGestures = GetGestures(Side.Left).Where(x => x.SelectedFunction.IsManualEmergencyAlert());

            IsManualAlertSupported = rightGestures.Any() || leftGestures.Any();
            if (IsManualAlertSupported)
            {
                IList<UserControlAttributes> descriptors = BuildListOfGestureDescriptors(rightGestures, leftGestures);

                ManualAlertText = BuildManualAlertSectionStrings(descriptors);

                // Takes the first ManualFallManagementIndicatorViewModel among the composite
                // indicators, or null, and shares that same instance between both columns.
                FallManagementIndicatorViewModel fallManagementIndicator = _indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators.OfType<ManualFallManagementIndicatorViewModel>().FirstOrDefault();

                var tableColumnFactory = new List<GenericTableColumnFactory>
                                         {
                                             new DeviceGuideIndicatorEventColumnFactory(fallManagementIndicator),
                                             new DeviceGuideTextToSpeechSupportedIndicatorColumnFactory(fallManagementIndicator, false), 
                                         };

                ManualAlertTableViewModel = new GenericTableViewModel(Instruments, tableColumnFactory);
            }
        }

        private DualStyleTextBlockViewModel BuildManualAlertSectionStrings(IList<UserControlAttributes> descriptors)
        {
            return new DualStyleTextBlockViewModel(BuildTextFromUserControlAttributes(descriptors, CreateManualAlertStringsForOneSide, CreateManualAlertStringsForBinaurallyEqualSettings), _textToBold);
        }

        /// <summary>
        /// Reads Instruments[side] directly, without the CROS receiver redirection used by the
        /// other builders, so the descriptor's own side decides the switch type. Only extended
        /// presses on an AlternatingButton produce text.
        /// </summary>
        private string CreateManualAlertStringsForOneSide(UserControlAttributes controlAttributes)
        {
            var sideString = GetLowercaseSideString(controlAttributes.Side);
            var text = string.Empty;
            var circuitConfiguration = Instruments[controlAttributes.Side].VirtualHearingAid.HearingAidConfiguration.CircuitConfiguration;

            if (controlAttributes.Gesture.IsExtendedPress() 
                && circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
            {
                text = string.Format(CultureInfo.InvariantCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Manual_Alert_AlternatingFootswitchAndGestures_Template), sideString);
            }

            return text;
        }

        /// <summary>
        /// The switch type comes from the instrument returned by the base class's
        /// GetACurrentFittingInstrument, not from a side lookup.
        /// </summary>
        private string CreateManualAlertStringsForBinaurallyEqualSettings(UserControlAttributes controlAttributes)
        {
            var text = string.Empty;
            
            CircuitConfiguration circuitConfiguration = GetACurrentFittingInstrument().VirtualHearingAid.HearingAidConfiguration.CircuitConfiguration;

            if (controlAttributes.Gesture.IsExtendedPress() 
                && circuitConfiguration.SwitchType == SwitchType.AlternatingButton)
            {
                text = DeviceGuideTranslator.GetString(ProFitStringKeys.ProFit_Manual_Alert_AlternatingFootswitchAndGestures);
            }

            return text;
        }

        public bool PhoneCallContextualUIEnabled
        {
            get => _phoneCallContextualUIEnabled;
            set => SetProperty(ref _phoneCallContextualUIEnabled, value);
        }

        /// <summary>
        /// Evaluated on every read. The stereo wording is used only when every instrument visible
        /// from SupportedSide has the IsScifEnabled adjustment on; since All is true for an empty
        /// sequence, no visible instruments also give the stereo wording.
        /// </summary>
        public string ManagePhoneCallsDescription =>
            Instruments.ViewFrom(SupportedSide).All(fi => fi.VirtualHearingAid?.GetComponent<IFittingConfigurationFeature>()?.IsScifEnabled?.Position == true) ?
            DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_StereoMode_Stereo) :
            DeviceGuideTranslator.GetString(ProFitStringKeys.ProFitDeviceGuide_Level_StereoMode_Phone);

        /// <summary>
        /// Always null for this page; no memory table is produced here.
        /// </summary>
        public GenericTableViewModel MemoryTableViewModel => null;

        /// <summary>
        /// On an actual change, the URL is encoded as a QR code with default error correction and
        /// rendered at 20 pixels per module. The rendered bitmap is disposed by the using block, so
        /// a clone is stored. The previous bitmap is captured before the assignment and disposed
        /// after it, and an empty URL clears the bitmap.
        /// </summary>
        public string PhoneCompatabilityURL
        {
            get => _phoneCompatabilityURL;
            set
            {
                if (SetProperty(ref _phoneCompatabilityURL, value))
                {
                    QRCodeGenerator qrGenerator = new QRCodeGenerator();
                    QRCodeData qrCodeData = qrGenerator.CreateQrCode(value, QRCodeGenerator.ECCLevel.Default);
                    QRCode qrCode = new QRCode(qrCodeData);
                    var bitmap = PhoneCompatabilityBitmap;
                    if (string.IsNullOrEmpty(value)) PhoneCompatabilityBitmap = null;
                    else using (Bitmap qrCodeImage = qrCode.GetGraphic(20))
                        {
                            PhoneCompatabilityBitmap = (Bitmap)qrCodeImage.Clone();
                        }
                    bitmap?.Dispose();
                }
            }
        }

        /// <summary>
        /// Holds the GDI+ bitmap and derives the WPF image source from it whenever the value
        /// changes. The bitmap held before the call is disposed after the assignment.
        /// </summary>
        public Bitmap PhoneCompatabilityBitmap
        {
            get => _phoneCompatabilityBitmap;
            set
            {
                Bitmap disposableBitmap = _phoneCompatabilityBitmap;
                if (SetProperty(ref _phoneCompatabilityBitmap, value))
                {
                    if (value == null) PhoneCompatabilityQRCodeSource = null;
                    else
                    {
                        // GetHbitmap creates an unmanaged GDI bitmap handle that the garbage
                        // collector does not free. The finally block releases it with DeleteObject
                        // even if the conversion throws, and the image source is scaled to 200 by
                        // 200.
                        IntPtr hBitmap = value.GetHbitmap();
                        try { PhoneCompatabilityQRCodeSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(200, 200)); }
                        finally { DeleteObject(hBitmap); }
                    }
                }
                disposableBitmap?.Dispose();
            }
        }

        /// <summary>
        /// P/Invoke to the GDI DeleteObject function, used to release the handle returned by
        /// GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public ImageSource PhoneCompatabilityQRCodeSource
        {
            get => _phoneCompatabilityQRCodeSource;
            set => SetProperty(ref _phoneCompatabilityQRCodeSource, value);
        }

        private bool _canShowIndicators;
        private bool _SplitIndicators;
        private bool _isCustomOrInTheEar;
        private bool _isWired;
        /// <summary>
        /// Cache behind the SelectionManager property; it stays null until the configuration panel
        /// exposes a user-control function.
        /// </summary>
        private UserControlSelectionManager _selectionManager;
        private bool _supportsMyZenrovio;
        private bool _supportsTruLink;
        private string _truLinkText;
        private string _truLinkHeaderText;
        private bool _remoteProgrammingTokenAvailable;
        private string _remoteProgrammingToken;
        private bool _hasSleepMode;
        private bool _isCrosFitting;
        private DualStyleTextBlockViewModel _programText;
        private GenericTableViewModel _genericTableViewModel;
        private bool _hasProgramsAndCanChangeThem;
        private GenericTableViewModel _manualAlertTableViewModel;
        private bool _isManualAlertSupported;
        private DualStyleTextBlockViewModel _manualAlertText;
        private bool _phoneCallContextualUIEnabled;
        private string _phoneCompatabilityURL;
        /// <summary>
        /// Owned by this view model: replacing it through the property disposes the previous
        /// instance.
        /// </summary>
        private Bitmap _phoneCompatabilityBitmap;
        private ImageSource _phoneCompatabilityQRCodeSource;
        private DeviceGuidePage _indicatorsSectionPage;
        private DeviceGuidePage _programSectionPage;
        private DeviceGuidePage _lowBatterySectionPage;
        private DeviceGuidePage _myZenrovioSectionPage;
        private DeviceGuidePage _managePhoneCallsSectionPage;
        private DeviceGuidePage _phoneCompatibilitySectionPage;

        /// <summary>
        /// Shared signature of the one-side and binaural text builders; returning null or an empty
        /// string drops the descriptor from the joined text.
        /// </summary>
        private delegate string CreateStringsDelegate(UserControlAttributes item);
    }
}
