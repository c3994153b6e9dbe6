/*
 * This view model builds the text and image content for a remote-control page of the device guide.
 * The constructor creates the image-with-legend view model from eight translated legend strings.
 * It also stores two optional accessory features taken from the current fitting instrument's
 * virtual hearing aid and fixes the pairing header. FavoriteSectionText and PairingInstructionText
 * are computed on first read and cached in backing fields. The favorite text turns the
 * favorite-button action into a translated description, and the pairing text depends on the CROS
 * device type and the side being fitted. Two virtual members let subclasses supply their own
 * stream-start text and pairing text.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories;

/// <summary>
/// Interaction logic for StarLink1RemoteControlPageView.xaml
/// </summary>
[SuppressMessage(
    "Maintainability",
    "CA1506:Avoid excessive class coupling",
    Justification = "Will refactor and test later.")]
public partial class StarLink1RemoteControlPageView
{
    public StarLink1RemoteControlPageView()
    {
        InitializeComponent();
    }
}

/// <inheritdoc />
[Export, PartCreationPolicy(CreationPolicy.NonShared)]
[SuppressMessage(
    "Maintainability",
    "CA1506:Avoid excessive class coupling",
    Justification = "Will refactor and test later.")]
public class StarLink1RemoteControlPageViewModel : BinauralFittingViewModel
{
    private readonly IBleNonPairableAccessoriesSubFeature? _bleNonPairableAccessories;
    private readonly IAccessoriesLEAudioFeature? _leAudioAccessoriesFeature;

    private string? _pairingInstructionText;
    private string? _favoriteSectionText;

    /// <summary>
    /// Gets the view model for the advanced legend and image that will contain the loaded device image to zoom in on
    /// as well as the translated legend text.
    /// </summary>
    public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="StarLink1RemoteControlPageViewModel"/> class.
    /// </summary>
    /// <param name="context">View model context.</param>
    [ImportingConstructor]
    public StarLink1RemoteControlPageViewModel(IFittingViewModelContext context)
        : base(context)
    {
        // GetAdvancedLegendItems is static and reads no fields, so this can run before the
        // accessory features are assigned below.
        ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
        {
            LegendItems = GetAdvancedLegendItems(),
            Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuideContent_RemoteControl_Title),
            ImageType = AccessoryImageType.ParisRemote
        };

        var fI = GetACurrentFittingInstrument();
        // The null-conditional leaves this field null when the hearing aid has no
        // IAccessoriesFeature component.
        _bleNonPairableAccessories = fI.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories;
        // Either field may end up null; GetFavoriteButtonAction checks each one before using it.
        _leAudioAccessoriesFeature = fI.VirtualHearingAid.GetComponent<IAccessoriesLEAudioFeature>();

        // Computed once here, unlike the two lazily cached texts, so later changes to the CROS
        // device type do not update the header.
        PairingInstructionHeader = GetPairingInstructionHeader();
    }

    /// <summary>
    /// Builds the legend from eight translated items in a fixed order, so their positions match the
    /// numbered items of the image. The translation is taken when the view model is constructed.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<string> GetAdvancedLegendItems() =>
        new System.Collections.Generic.List<string>
        {
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem1),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem2),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem3),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem4),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem5),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem6),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem7),
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_LegendItem8)
        };

    /// <summary>
    /// Gets the favorite section text.
    /// </summary>
    public string FavoriteSectionText
    {
        get
        {
            // GetFavoriteSectionText returns string.Empty when no action is available, and an
            // empty cache fails this test. In that case the text is recomputed on every read
            // instead of being cached.
            if (string.IsNullOrEmpty(_favoriteSectionText))
            {
                _favoriteSectionText = GetFavoriteSectionText(GetFavoriteButtonAction());
            }

            // The field is non-null here because the branch above assigns it a returned string
            // whenever it was null or empty.
            return _favoriteSectionText!;
        }
    }

    /// <summary>
    /// Gets the Favorite button action associated with the features being shown.
    /// </summary>
    /// <returns>The Favorite button action.</returns>
    protected FavoriteButtonAction? GetFavoriteButtonAction()
    {
        // The BLE non-pairable sub-feature takes priority. When both features are present, the LE
        // Audio action is never consulted.
        if (_bleNonPairableAccessories is not null)
        {
            return _bleNonPairableAccessories.FavoriteButtonAction.Position;
        }

        if (_leAudioAccessoriesFeature is not null)
        {
            return _leAudioAccessoriesFeature.FavoriteButtonActionAdjustment.Position;
        }

        // Neither feature is available, which leads to an empty favorite section.
        return null;
    }

    /// <summary>
    /// This gets the custom description for the control based on the assigned feature.
    /// </summary>
    /// <param name="specialFeature">The description of doing functionality customized for the feature.</param>
    /// <returns>The feature text to display.</returns>
    private string GetFavoriteSectionText(FavoriteButtonAction? specialFeature)
    {
        // With no action, an empty string is returned instead of the default text. Example: with
        // both features missing the favorite section is blank, whereas an unmatched action falls
        // through to the default text at the end.
        if (specialFeature is null)
        {
            return string.Empty;
        }

        if (specialFeature == FavoriteButtonAction.Home)
        {
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_Home);
        }

        if (specialFeature == FavoriteButtonAction.StartStopAudioStream)
        {
            // On firmware platforms at or above Triumph, this action shares the accessory-stream
            // text used for AccessoryStartStop below. Older platforms use the overridable
            // property.
            if (GetACurrentFittingInstrument()
                    .VirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(
                        FirmwarePlatform.Triumph))
            {
                return DeviceGuideTranslator.GetString(
                    ProFitStringKeys.DGAC_RC_AssignedFunction_StartStopAccessoryStream);
            }

            return StartStopAccessoryStreamText;
        }

        if (specialFeature == FavoriteButtonAction.TinnitusOnOff)
        {
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_TinnitusOnOff);
        }

        if (specialFeature == FavoriteButtonAction.JumpToMemory4)
        {
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_JumpToMemory4);
        }

        if (specialFeature == FavoriteButtonAction.NoiseControl)
        {
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_NoiseControl);
        }

        if (specialFeature == FavoriteButtonAction.AdaptiveTuning)
        {
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_AdaptiveTuning);
        }

        if (specialFeature == FavoriteButtonAction.AccessoryStartStop)
        {
            return DeviceGuideTranslator.GetString(
                ProFitStringKeys.DGAC_RC_AssignedFunction_StartStopAccessoryStream);
        }

        // Any action not matched above gets the default assigned-function text.
        return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_Default);
    }

    /// <summary>
    /// Virtual so that a derived page can replace the stream-start wording used on pre-Triumph
    /// firmware.
    /// </summary>
    protected virtual string StartStopAccessoryStreamText
        => DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_AssignedFunction_TfsAudioStreamingStart);

    /// <summary>
    /// Gets the pairing instruction text.
    /// </summary>
    public string PairingInstructionText
    {
        get
        {
            // Same lazy caching as FavoriteSectionText: the value is recomputed whenever the
            // cached one is null or empty.
            if (string.IsNullOrEmpty(_pairingInstructionText))
            {
                _pairingInstructionText = GetPairingInstructionText();
            }

            return _pairingInstructionText!;
        }
    }

    /// <summary>
    /// Gets the header for the paring instruction.
    /// </summary>
    public string PairingInstructionHeader { get; }

    /// <summary>
    /// Builds the pairing paragraph from the CROS type and side of the current fitting instrument.
    /// Type Ta returns a fixed telecoil-and-Bluetooth paragraph; other types format a template with
    /// three side-dependent words.
    /// </summary>
    protected virtual string GetPairingInstructionText()
    {
        var fi = GetACurrentFittingInstrument();
        if (fi.CrosDeviceType == CrosDeviceType.Ta)
        {
            return
                DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_Instructions_TelecoilAndBluetooth_Paragraph1);
        }

        // For a Cros device, the instrument's own side is used. Otherwise, the other side is used.
        // Example: a Cros device fitted Left gives Left, while a non-Cros device fitted Left gives
        // the other side of Left.
        var xInfoSide = fi.CrosDeviceType == CrosDeviceType.Cros
                            ? fi.Side // Cros device will always pair to itself which is the xSide
                            : fi.Side.GetOtherSide();

        // Picks the side opposite xInfoSide. Example: Cros fitted Left gives xInfoSide Left, so
        // otherSide is Left's other side. Non-Cros fitted Left gives an xInfoSide that differs
        // from Left, so otherSide is Left.
        var otherSide = xInfoSide == fi.Side ? fi.Side.GetOtherSide() : fi.Side;

        // Although it is named sideBeingFitted, the word comes from otherSide, not directly from
        // fi.Side.
        string sideBeingFitted = otherSide == Side.Left
                                     ? DeviceGuideTranslator.GetString(ProFitStringKeys.Word_Left)
                                     : DeviceGuideTranslator.GetString(ProFitStringKeys.Word_Right);
        string xInfoSidePronoun = xInfoSide == Side.Left ? DeviceGuideTranslator.GetString(ProFitStringKeys.Word_Left) : DeviceGuideTranslator.GetString(ProFitStringKeys.Word_Right);
        // The pronoun also follows xInfoSide: Left selects the Him word, and any other side
        // selects the Her word.
        string instructionForm = xInfoSide == Side.Left
                                     ? DeviceGuideTranslator.GetString(ProFitStringKeys.Word_Him)
                                     : DeviceGuideTranslator.GetString(ProFitStringKeys.Word_Her);

        // The arguments go into the template in this order: xInfoSide word, pronoun, then
        // otherSide word. Invariant culture applies only to formatting the arguments; the template
        // itself comes from the translator.
        return string.Format(
            CultureInfo.InvariantCulture,
            DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_Instructions_Paragraph3),
            xInfoSidePronoun,
            instructionForm,
            sideBeingFitted);
    }

    /// <summary>
    /// Type Ta gets the telecoil-and-Bluetooth title, and every other CROS device type gets the
    /// standard instructions title.
    /// </summary>
    private string GetPairingInstructionHeader()
    {
        if (GetACurrentFittingInstrument().CrosDeviceType == CrosDeviceType.Ta)
        {
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_Instructions_TelecoilAndBluetooth_Title);
        }

        return DeviceGuideTranslator.GetString(ProFitStringKeys.DGAC_RC_Instructions_Title);
    }
}
