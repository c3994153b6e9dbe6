/*
 * Builds the device-guide page for the StarLink2 remote control. The constructor looks up the
 * current fitting instrument's accessory components and fills the image-and-legend model with
 * seven translated button labels. It picks the page title by whether an LE Audio accessories
 * component exists, and it computes the pairing header once. The favorite-button and pairing texts
 * are built lazily on first read, from the stored components and the instrument's CROS type and
 * side, so they rely on the constructor having run first. Every displayed string comes from
 * DeviceGuideTranslator, keyed by ProFitStringKeys.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Text;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// This class is the view model for the StarLink2RemoteControlPageView. It will populate the viewModel with all information and make its available for
    /// the binding engine to read and use when the page is instantiated.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class StarLink2RemoteControlPageViewModel : BinauralFittingViewModel
    {
        #region Fields

        /// <summary>
        /// Field to store the Starlink2 available EA features
        /// </summary>
        private readonly IBleNonPairableAccessoriesSubFeature _bleNonPairableAccessories;

        /// <summary>
        /// Field to store the Starlink2 available LE Audio features
        /// </summary>
        private readonly IAccessoriesLEAudioFeature _leAudioAccessoriesFeature;

        /// <summary>
        /// Field to store the pairing text section
        /// </summary>
        private string _pairingInstructionText;

        /// <summary>
        /// Field to store the favorite text section
        /// </summary>
        private string _favoriteSectionText;
        #endregion

        #region Properties

        /// <summary>
        /// Getter for the ImageWithLegendViewModel of the StarLink2RemoteControl product
        /// </summary>
        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; }

        /// <summary>
        /// Getter for the favorite section text
        /// </summary>
        public string FavoriteSectionText
        {
            // The text is cached in the backing field on first read. An empty result, which a null
            // favorite action produces, is not treated as cached, so each later read runs the
            // lookup again.
            get
            {
                if (string.IsNullOrEmpty(_favoriteSectionText))
                {
                    _favoriteSectionText = GetFavoriteSectionText(GetFavoriteButtonAction());
                }

                return _favoriteSectionText;
            }
        }

        /// <summary>
        /// Gets the favorite button action.
        /// </summary>
        /// <returns>The favorite button action</returns>
        protected FavoriteButtonAction GetFavoriteButtonAction()
        {
            // The BLE non-pairable accessories feature takes precedence: when both components are
            // present, only its favorite-button position is used.
            if (_bleNonPairableAccessories != null)
            {
                return _bleNonPairableAccessories.FavoriteButtonAction.Position;
            }

            if (_leAudioAccessoriesFeature != null)
            {
                return _leAudioAccessoriesFeature.FavoriteButtonActionAdjustment.Position;
            }

            // Neither component was found on the instrument, so no action is reported;
            // GetFavoriteSectionText turns this null into an empty string.
            return null;
        }

        /// <summary>
        /// Get the favorite section text
        /// </summary>
        /// <param name="specialFeature">The special feature of the feature section</param>
        /// <returns>The favorite section text</returns>
        private string GetFavoriteSectionText(FavoriteButtonAction specialFeature)
        {
            if (specialFeature == null)
            {
                return string.Empty;
            }

            // The action is compared by equality against each FavoriteButtonAction value in turn,
            // and the first match picks the translated text.
            if (specialFeature == FavoriteButtonAction.Home)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionHome);
            }

            if (specialFeature == FavoriteButtonAction.StartStopAudioStream)
            {
                // For StartStopAudioStream the current instrument's firmware platform decides.
                // Platforms at least Ft75xPokeyDsp get the same default-setting text as
                // AccessoryStartStop, and older platforms get the start/stop music streaming text.
                if (GetACurrentFittingInstrument().VirtualHearingAid.FirmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Ft75xPokeyDsp))
                {
                    return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionDefaultSetting);
                }
                else
                {
                    return StartStopAccessoryStreamText;
                }               
            }

            if (specialFeature == FavoriteButtonAction.TinnitusOnOff)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionTinnitus);
            }

            if (specialFeature == FavoriteButtonAction.JumpToMemory4)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionJump);
            }

            if (specialFeature == FavoriteButtonAction.NoiseControl)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionNoiseControl);
            }

            if(specialFeature == FavoriteButtonAction.AdaptiveTuning)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionAdaptiveTuning);
            }

            if (specialFeature == FavoriteButtonAction.AccessoryStartStop)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionDefaultSetting);
            }

            // Any other non-null action that matched none of the checks above falls back to the
            // generic default favorite text.
            return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionDefault);
        }

        /// <summary>
        /// Getter for the pairing instruction text
        /// </summary>
        public string PairingInstructionText
        {
            // Computed on first read and stored in the backing field; it is rebuilt only while the
            // stored value is null or empty.
            get
            {
                if (string.IsNullOrEmpty(_pairingInstructionText))
                {
                    _pairingInstructionText = GetPairingInstructionText();
                }

                return _pairingInstructionText;
            }
        }

        /// <summary>
        /// Getter for the pairing instruction header
        /// </summary>
        public string PairingInstructionHeader { get; }

        /// <summary>
        /// Gets the pairing instruction header.
        /// </summary>
        /// <returns>The pairing instruction header</returns>
        private string GetPairingInstructionHeader()
        {
            // Only instruments with a CROS device type get the BCDB header key; instruments with
            // no CROS type use the plain header.
            if (GetACurrentFittingInstrument().CrosDeviceType != CrosDeviceType.None)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AccessoryPairingInstructionHeaderBCDB);
            }
            else
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AccessoryPairingInstructionHeader);        
            }
        }

        /// <summary>
        /// Builds the pairing paragraph from a translated template. Instruments without a CROS
        /// device type get one side word, and CROS instruments get two side words, one for the
        /// right slot and one for the left slot.
        /// </summary>
        private string GetPairingInstructionText()
        {
            var fittingInstrument = GetACurrentFittingInstrument();

            if (fittingInstrument.CrosDeviceType == CrosDeviceType.None)
            {
                var side = string.Empty;
                // FeatureSupportedSide comes from the base view model. Left and Right get their
                // own side words, and every other value gets the binaural word.
                switch (FeatureSupportedSide)
                {
                    case FittingSide.Left:

                        side = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_SideLeft);

                        break;

                    case FittingSide.Right:

                        side = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_SideRight);

                        break;

                    default:

                        side = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_SideBinaural);

                        break;
                }

                // The non-CROS template receives the chosen side word as its only format argument.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlPairingSectionText),
                    side);            
            }
            else
            {

                var leftSide = string.Empty;
                var rightSide = string.Empty;

                // The right slot holds the instrument's own side when it is a CROS transmitter,
                // and the opposite side for any other CROS type. Example: a Left transmitter gives
                // right slot Left and left slot Right; a Left instrument of another CROS type
                // gives right slot Right and left slot Left.
                var rightSideValue = (fittingInstrument.CrosDeviceType == CrosDeviceType.CrosTransmitter) ? fittingInstrument.Side : fittingInstrument.Side.GetOtherSide();
                // The left slot takes whichever of Side and Side.GetOtherSide() the right slot did
                // not take.
                var leftSideValue = (rightSideValue == fittingInstrument.Side) ? fittingInstrument.Side.GetOtherSide() : fittingInstrument.Side;

                // Any side value other than Side.Left is shown with the Right word.
                leftSide = (leftSideValue == Side.Left) ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Left) : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Right);
                rightSide = (rightSideValue == Side.Left) ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Left) : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_Right);

                // The BCDB template receives the right-slot word as argument {0} and the left-slot
                // word as argument {1}.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlPairingSectionTextBCDB),
                    rightSide,
                    leftSide);
            }   
        }

        /// <summary>
        /// Getter for the starlink2 start/stop favorite option text
        /// </summary>
        public string StartStopAccessoryStreamText => DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlFavoriteSectionStartStopMusicStreaming);

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize the ViewModel before the Part is instantiated. This method will retrieve all the right values and format it to be used in the view itself.
        /// </summary>
        /// <param name="context"></param>
        [ImportingConstructor]
        public StarLink2RemoteControlPageViewModel(IFittingViewModelContext context)
            : base(context)
        {
            
            // The title given here is replaced at the end of this constructor by the LE Audio
            // check, so the final title is decided there.
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
            {
                LegendItems = GetStarlink2LegendItems(),
                Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlPageTitle),
                ImageType = AccessoryImageType.StarLink2
            };

            // Both accessory components are read from the instrument's VirtualHearingAid through
            // the component container interface. The lazy text getters depend on these readonly
            // fields, which can only be assigned in this constructor.
            var currentInstrument = GetACurrentFittingInstrument();
            // If no IAccessoriesFeature component is returned, the null-conditional leaves the
            // field null, and GetFavoriteButtonAction then consults the LE Audio feature instead.
            _bleNonPairableAccessories = ((PRINOZO.Common.ComponentFramework.IComponentContainer)currentInstrument.VirtualHearingAid).GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories;
            _leAudioAccessoriesFeature = ((PRINOZO.Common.ComponentFramework.IComponentContainer)currentInstrument.VirtualHearingAid).GetComponent<IAccessoriesLEAudioFeature>();

            // The header property is get-only, so it is computed once here, unlike the pairing and
            // favorite texts, which are built on first read.
            PairingInstructionHeader = GetPairingInstructionHeader();

            // This repeats the LE Audio component lookup made for _leAudioAccessoriesFeature. Its
            // presence selects the ZenrovioSound title, and its absence selects the default title.
            bool isZenrovioSound = ((PRINOZO.Common.ComponentFramework.IComponentContainer)GetACurrentFittingInstrument().VirtualHearingAid).GetComponent<IAccessoriesLEAudioFeature>() != null;

            ImageWithLegendViewModel.Title = isZenrovioSound
                ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlPageTitleZenrovioSound)
                : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlPageTitleDefault);
        }

        /// <summary>
        /// Gets the starlink2 legend items.
        /// </summary>
        /// <returns>The starlink2 legend items</returns>
        protected static IEnumerable<string> GetStarlink2LegendItems()
        {
            // A new list is built on each call, and the image control receives the legend items in
            // this order.
            return new List<string>()
                {
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_CenterButton),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_ArrowButtons),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_Dot),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_Line),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_SideButton),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_PhoneButton),
                    DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_StarLink2RemoteControlLegendItem_MusicNoteButton)
                };
        }
        #endregion
    }
}
