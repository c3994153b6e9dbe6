using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.HearingAid;
using Nito.AsyncEx;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections;

/// <summary>
/// Base abstract class for all sections in a Device Guide report as well as its landing page.
/// Defines abstract functions for determining with each specific section should be shown
/// with the current or requested configuration.
/// </summary>
public abstract class DeviceGuideSectionViewModel : BinauralFittingViewModel
{
    protected readonly ConfigurationPanelViewModel _configurationPanelViewModel;
    protected readonly AccessoriesViewModelBase _accessoriesViewModel;
    protected readonly IndicatorsViewModel _indicatorsViewModel;
    protected readonly bool _supportsLEAudioAccessories;
    protected readonly IList<string> _textToBold;

    private bool _isAvailable = true;
    private bool _isCrosFitting;
    private bool _isWired;
    private bool _isCustomOrInTheEar;
    private bool _supportsMyZenrovio;
    private bool _supportsTruLink;

    protected static bool _showIndicatorsInitiatedFromRemote;

    private UserControlSelectionManager? _selectionManager;

    /// <inheritdoc />
    protected DeviceGuideSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel,
        SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel)
        : base(context)
    {
        _configurationPanelViewModel = configurationPanelViewModel;
        _indicatorsViewModel = indicatorsViewModel;

        // If any instrument supports LE Audio accessories, the whole guide uses the LE Audio
        // accessory view, even when the other side does not.
        _supportsLEAudioAccessories = Instruments?.Any(fi =>
        {
            var hearingAid = fi.VirtualHearingAid;
            return hearingAid is not null && hearingAid.SupportsLEAudioAccessories();
        }) ?? false;

        // Exactly one accessory view is chosen; if the matching one is null, _accessoriesViewModel
        // stays null and SetActive, SetInactive and BuildAccessoriesText will throw.
        if (leAudioAccessoriesViewModel is not null && _supportsLEAudioAccessories)
        {
            _accessoriesViewModel = leAudioAccessoriesViewModel;
        }
        else if (slotBasedAccessoriesViewModel is not null && !_supportsLEAudioAccessories)
        {
            _accessoriesViewModel = slotBasedAccessoriesViewModel;
        }

        IsCustomStyle = Instruments?.Any(i => i.VirtualHearingAid?.HearingAidConfiguration?.ProductType == ProductType.Custom) ?? false;

        // A device counts as wired when its connectivity capabilities are known and lack the
        // MfiChip flag; if the capabilities are null, the device is not counted as wired.
        IsWired = Instruments?.Any(i => i.VirtualHearingAid?.HearingAidConfiguration?.ConnectivityCapabilities is not null &&
            !i.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(PRINOZO.TeldeLia.Definition.ProductStructures.ConnectivityCapabilities.ZenrovioBluetooth)) ?? false;
        IsCrosFitting = SupportedInstruments.Any(fi => fi.CrosDeviceType.IsPartOfCrosSystem());
        SupportsTruLink = Instruments.Either((fi, _) => fi.VirtualHearingAid is not null && fi.VirtualHearingAid.IsBluetoothToMobileDevice());
        // My Zenrovio needs the UI feature switch, TruLink support and at least one side with an
        // MfiChip.
        SupportsMyZenrovio = UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.MyZenrovio) &&
            SupportsTruLink &&
            Instruments.Either((fi, _) => fi.VirtualHearingAid is not null && fi.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(
                PRINOZO.TeldeLia.Definition.ProductStructures.ConnectivityCapabilities.ZenrovioBluetooth));

        // The translated Left and Right words, which get emphasis in the generated text.
        _textToBold =
        [
            DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Left),
            DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Right)
        ];
    }

    /// <inheritdoc />
    protected override void SetActive()
    {
        base.SetActive();

        // The child panels are switched on and off together with this section, so they are active
        // only while the section is.
        _configurationPanelViewModel.IsActive = true;
        _indicatorsViewModel.IsActive = true;
        _accessoriesViewModel.IsActive = true;
    }

    /// <inheritdoc />
    protected override void SetInactive()
    {
        base.SetInactive();

        _configurationPanelViewModel.IsActive = false;
        _indicatorsViewModel.IsActive = false;
        _accessoriesViewModel.IsActive = false;
    }

    /// <summary>
    /// Gets a value indicating whether this section should be shown for the current or requested configuration of the fitting session.
    /// </summary>
    public virtual bool IsAvailable
    {
        get => _isAvailable;
        set => SetProperty(ref _isAvailable, value);
    }

    /// <summary>
    /// Gets a value indicating whether the report is generated for a CROS system.
    /// </summary>
    public bool IsCrosFitting
    {
        get => _isCrosFitting;
        set => SetProperty(ref _isCrosFitting, value);
    }

    /// <summary>
    /// Gets a value indicating whether the fitted instrument is a wired device.
    /// </summary>
    public bool IsWired
    {
        get => _isWired;
        protected set => SetProperty(ref _isWired, value);
    }

    /// <summary>
    /// Gets a value indicating whether the fitted instrument is a custom device.
    /// </summary>
    public bool IsCustomStyle
    {
        get => _isCustomOrInTheEar;
        protected set => SetProperty(ref _isCustomOrInTheEar, value);
    }

    /// <summary>
    /// Gets a value indicating whether the device guide supports the My Zenrovio application.
    /// </summary>
    public bool SupportsMyZenrovio
    {
        get => _supportsMyZenrovio;
        set => SetProperty(ref _supportsMyZenrovio, value);
    }

    /// <summary>
    /// Gets a value indicating whether the device guide supports the TruLink mobile application.
    /// </summary>
    public bool SupportsTruLink
    {
        get => _supportsTruLink;
        set => SetProperty(ref _supportsTruLink, value);
    }

    /// <summary>
    /// Gets a value indicating whether the device guide supports broadcast functionality.
    /// </summary>
    public bool SupportsBroadcastFunctionality => SelectionManager?.SupportsBroadcastFunctionality ?? false;

    /// <summary>
    /// Gets the string value for the provided <see cref="ProFitStringEnums.ProFitStringKeys.Common_Left">FittingSide</see> and makes it lowercase.
    /// </summary>
    /// <remarks>
    /// Used to build a text string containing the enum value, expected to be used in the content shown on the UserControl images.
    /// </remarks>
    public static string GetLowercaseSideString(FittingSide side)
    {
        return side switch
        {
            FittingSide.Left => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Left),
            FittingSide.Right => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.Common_Right),
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Set the flag indicating whether the indicators should be shown because they were requested by a remote device.
    /// </summary>
    public static void SetShowIndicatorsInitiatedFromRemote(bool showIndicatorsInitiatedFromRemote)
    {
        _showIndicatorsInitiatedFromRemote = showIndicatorsInitiatedFromRemote;
    }

    /// <summary>
    /// Gets the <see cref="UserControlSelectionManager"/> for user control selection.
    /// </summary>
    public UserControlSelectionManager? SelectionManager
    {
        get
        {
            // Resolved lazily from the first user-control function and then cached; while no
            // function exists it stays null and is looked up again on every read.
            if (_selectionManager is null)
            {
                var firstUserControlFunction = _configurationPanelViewModel.UserControlFunctions.FirstOrDefault();
                if (firstUserControlFunction is not null)
                {
                    _selectionManager = firstUserControlFunction.SelectionManager;
                }
            }

            return _selectionManager;
        }
    }

    /// <summary>
    /// For the requested side, return all of the gestures that belong to that side, or if not set, return an empty collection.
    /// </summary>
    public IEnumerable<IGestureViewModel> GetGestures(Side side) => (side == Side.Right ? SelectionManager?.RightGestures : SelectionManager?.LeftGestures) ?? [];

    /// <summary>
    /// Map the descriptor information returned from the either the local gesture list or the device gesture list to a string combining
    /// the function and gesture from the given <see cref="FunctionViewModel"/> and the <see cref="IGestureViewModel"/>.
    /// </summary>
    public IList<UserControlAttributes> BuildListOfGestureDescriptors(IEnumerable<IGestureViewModel> rightGestures, IEnumerable<IGestureViewModel> leftGestures)
    {
        IList<UserControlAttributes> attributes = [];
        var binaurals = new List<UserControlAttributes>();

        foreach (var gesture in rightGestures)
        {
            // A right gesture is binaural when the left side has the same function, or both are
            // sprinkler functions, and a similar gesture or both are rotate gestures.
            var isGestureBinaural = leftGestures.Any(x => (x.SelectedFunction == gesture.SelectedFunction || (x.SelectedFunction.IsSprinkler() && gesture.SelectedFunction.IsSprinkler())) &&
                (x.GestureType.IsGestureSimilar(gesture.GestureType) || (x.GestureType == UserControlGesture.GestureRotate && gesture.GestureType == UserControlGesture.GestureRotate)));

            var userControl = new UserControlAttributes
            {
                Side = isGestureBinaural ? FittingSide.Binaural : FittingSide.Right,
                Function = gesture.SelectedFunction,
                Gesture = gesture.GestureType,
            };

            attributes.Add(userControl);

            if (isGestureBinaural)
            {
                binaurals.Add(userControl);
            }
        }

        // Left gestures already covered by a binaural right entry are skipped, so each binaural
        // control is listed once, marked Both.
        foreach (var gesture in leftGestures)
        {
            var userControl = new UserControlAttributes
            {
                Side = FittingSide.Left,
                Function = gesture.SelectedFunction,
                Gesture = gesture.GestureType,
            };

            if (!binaurals.Exists(x => x.AreGesturesEquivalent(userControl)))
            {
                attributes.Add(userControl);
            }
        }

        return attributes;
    }

    /// <summary>
    /// Build the text string for the gestures, based on the provided text delegates with information taken from the provided attributes.
    /// </summary>
    /// <remarks>
    /// The text string is generated based on the provided one-side or binaural delegate.
    /// </remarks>
    public string BuildTextFromUserControlAttributes(IList<UserControlAttributes> descriptors, CreateStringsDelegate oneSideDelegate, CreateStringsDelegate binauralDelegate)
    {
        // Empty results are dropped and duplicate strings removed, so delegates may return an
        // empty string for controls that need no text.
        IEnumerable<string> capabilityStrings = descriptors.Select(d =>
        {
            return d.Side == FittingSide.Binaural ? binauralDelegate(d) : oneSideDelegate(d);
        }).Where(d => !string.IsNullOrEmpty(d)).Distinct();

        // Entries are separated by a blank line, for example "A\n\nB".
        return string.Join(Environment.NewLine + Environment.NewLine, capabilityStrings);
    }

    public static bool IsT2Enabled(IVirtualHearingAid? vha)
    {
        // Returns false when there is no hearing aid, no user controls feature or no touch-tone
        // setting.
        return vha?.GetComponent<IUserControlsFeature>()?.IsTouchToneRemoteControlEnabled?.Position ?? false;
    }

    /// <summary>
    /// Generate the text for the text-switch capability based on the provided <see cref="UserControlFunctionType">function type</see>
    /// if the fitted device supports the T2 remote capabilities.
    /// </summary>
    public string BuildT2Text(UserControlFunctionType functionType)
    {
        // Only the listed remote type and function pairs produce text; every other pair, including
        // Basic with ButtonPress, gives an empty string, which the text builder then drops.
        return (_configurationPanelViewModel.SupportedT2RemoteType, functionType) switch
        {
            (T2RemoteControlType.Full, UserControlFunctionType.SwitchProgram) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextSwitchProgram),
            (T2RemoteControlType.Full, UserControlFunctionType.VolumeChange) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextVolumeControl),
            (T2RemoteControlType.Full, UserControlFunctionType.ButtonPress) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTextSwitchProgramTuneal),
            (T2RemoteControlType.Full, UserControlFunctionType.Bluetooth) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextMuteHearingAid),
            (T2RemoteControlType.Basic, UserControlFunctionType.SwitchProgram) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextBasicButton),
            (T2RemoteControlType.Basic, UserControlFunctionType.VolumeChange) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextBasicVolumeUp),
            (T2RemoteControlType.Basic, UserControlFunctionType.Bluetooth) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextBasicVolumeDown),
            (T2RemoteControlType.Basic, UserControlFunctionType.SprinklerMode) => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgTouchToneTextConversationMode),
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Generate the text for the remote control capability.
    /// </summary>
    public string BuildAccessoriesText(UserControlFunctionType functionType)
    {
        // With no remote control paired, or for any function other than program, volume or
        // Bluetooth, the result is empty.
        if (_accessoriesViewModel.IsRemoteControlPaired)
        {
            string accessoryUserControlName = _supportsLEAudioAccessories ?
                DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgAccessoryControlLeAudio) :
                DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuideMsgAccessoryControl);

            switch (functionType)
            {
                case UserControlFunctionType.SwitchProgram:
                    // The translated template takes the accessory name as its first argument.
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.MiscDeviceGuideMsgAccessoryControlSwitchingProgram), accessoryUserControlName);
                case UserControlFunctionType.VolumeChange:
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.MiscDeviceGuideMsgAccessoryControlVolume), accessoryUserControlName);
                case UserControlFunctionType.Bluetooth:
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.MiscDeviceGuideMsgAccessoryControlBluetooth), accessoryUserControlName);
                default:
                    break;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// For the requested side of a specific instrument in a Device Guide report, return the associated <see cref="CircuitConfiguration"/>.
    /// </summary>
    /// <remarks>
    /// <see cref="BinauralFittingViewModel.Instruments"/> is indexible by <see cref="ProFit.Framework.Components.FittingSide"/> and does not support <see cref="ProFit.Framework.Components.FittingSide.Binaural"/>.
    /// Since all Cros based device behave the same way, we always use the transmitter for a Cros device.
    /// </remarks>
    public CircuitConfiguration GetNonCrosTransmitterCircuitConfigurationForSide(FittingSide side)
    {
        // Convert 'both' to left since both sides are the same.
        var actualSide = IsCrosFitting ? Instruments.GetTrueSide(fi => fi.CrosDeviceType == CrosDeviceType.Transmitter) :
            side == FittingSide.Binaural ? FittingSide.Left : side;

        // Instruments cannot be indexed by Both; for CROS the transmitter side is used whatever
        // side was asked for.
        return Instruments[actualSide].VirtualHearingAid.HearingAidConfiguration.CircuitConfiguration;
    }

    /// <summary>
    /// Delegate for creating the user control strings based on the user control attributes.
    /// Different delegates are used for sides which provide different text.
    /// </summary>
    /// <remarks>
    /// All create string delegates provide parameterized arguments indicating specific user control information including <br />
    /// 1. side (Left, Right, or Both) <br />
    /// 2. function <br />
    /// 3. gesture <br />.
    /// Based on item.Side is Left or Right (a single side), or the sides are binaural (FittingSide.Binaural).
    /// </remarks>
    public delegate string CreateStringsDelegate(UserControlAttributes item);
}
