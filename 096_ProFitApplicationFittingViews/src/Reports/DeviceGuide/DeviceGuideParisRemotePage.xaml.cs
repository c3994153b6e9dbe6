/*
 * Pairs the WPF page for the remote control accessory with a view model that supplies its legend,
 * the pairing instructions and the favourite button text. The constructor reads the current
 * fitting instrument once to fetch two optional accessory features, and it computes the pairing
 * header at that point. The favourite text and the pairing text are built on first read and then
 * cached. The favourite action comes from the BLE non-pairable feature when present, otherwise
 * from LE Audio. Two virtual members let a derived page change the stream text and the pairing
 * text.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;
using ProFit.Application.MVC.Models;
using ProFit.Controls.General.Support;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideParisRemotePage.xaml
    /// </summary>
    public partial class DeviceGuideParisRemotePage : UserControl
    {
        public DeviceGuideParisRemotePage()
        {
            InitializeComponent();
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceGuideParisRemotePageViewModel : DeviceGuidePageViewModel
    {
        /// <summary>
        /// Null when the instrument has no accessories feature. In that case the LE Audio feature
        /// is asked for the favourite button instead.
        /// </summary>
        private readonly PRINOZO.VirtualFitting.Features.Accessories.IBleNonPairableAccessoriesSubFeature _bleNonPairableAccessories;

        /// <summary>
        /// Null when the instrument has no LE Audio feature. If both fields are null, the favourite
        /// text is empty.
        /// </summary>
        private readonly PRINOZO.VirtualFitting.Features.Accessories.LEAudio.IAccessoriesLEAudioFeature _leAudioAccessoriesFeature;

        /// <summary>
        /// Cache for the lazy getter below. A null or empty value means the text has not been
        /// computed yet.
        /// </summary>
        private string _pairingInstructionText;

        private string _favoriteSectionText;

        public AccessoryImageWithLegendControlViewModel ImageWithLegendViewModel { get; }

        [ImportingConstructor]
        public DeviceGuideParisRemotePageViewModel(IFittingViewModelContext context) : base(context)
        {
            ImageWithLegendViewModel = new AccessoryImageWithLegendControlViewModel
            {
                LegendItems = GetAdvancedLegendItems(),
                Title = DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisRemoteBackTitle),
                ImageType =  AccessoryImageType.ParisRemote
            };

            // Both features come from the same current instrument. The accessories lookup is
            // null-conditional, so a missing feature leaves the BLE field null instead of
            // throwing.
            var fittingInstrument = GetACurrentFittingInstrument();
            _bleNonPairableAccessories = fittingInstrument.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Accessories.IAccessoriesFeature>()?.BleNonPairableAccessories;
            _leAudioAccessoriesFeature = fittingInstrument.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Accessories.LEAudio.IAccessoriesLEAudioFeature>();

            // The header is fixed at construction. The pairing text is built on first read
            // instead, so an override of GetPairingInstructionText runs on a fully constructed
            // derived object.
            PairingInstructionHeader = GetPairingInstructionHeader();

        }

        /// <summary>
        /// Eight captions in display order: the general button descriptions entry, followed by
        /// descriptions A to G. Static because it needs only the translator.
        /// </summary>
        private static IEnumerable<string> GetAdvancedLegendItems()
        {
            return new List<string>
            {
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_A),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_B),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_C),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_D),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_E),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_F),
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ButtonDescriptions_G)
            };
        }

        /// <summary>
        /// An empty result does not count as computed. When no favourite action is available, the
        /// text is rebuilt on every read and stays empty.
        /// </summary>
        public string FavoriteSectionText
        {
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
        /// The BLE non-pairable feature wins when present, even if the LE Audio feature also
        /// exists. With neither feature, the result is null. Both paths return the Position of the
        /// adjustment, which is then compared against the FavoriteButtonAction values.
        /// </summary>
        protected PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction GetFavoriteButtonAction()
        {

            if (_bleNonPairableAccessories != null)
            {
                return _bleNonPairableAccessories.FavoriteButtonAction.Position;
            }

            return _leAudioAccessoriesFeature?.FavoriteButtonActionAdjustment.Position;
        }

        /// <summary>
        /// Maps the action to a translated sentence by equality checks, in order. Null gives an
        /// empty string. Any action not matched below falls through to the program change text.
        /// </summary>
        private string GetFavoriteSectionText(PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction specialFeature)
        {
            if (specialFeature == null)
            {
                return string.Empty;
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.Home)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteHomePBS);
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.StartStopAudioStream)
            {
                // Example: on firmware at or above the Pure_10 platform, the plain start-audio
                // text is used. On older firmware, the overridable StartStopAccessoryStreamText is
                // returned, which by default is the "if supported" variant.
                if (GetACurrentFittingInstrument().VirtualHearingAid.FirmwareConfigurationVersion
                    .FirmwarePlatform.IsAtLeast(PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatform.Pure_10))
                {
                    return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteStartAudio);
                }
                return StartStopAccessoryStreamText;
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.TinnitusOnOff)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteTinnitus);
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.JumpToMemory4)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteMFA);
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.NoiseControl)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteNoiseManagement);
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.AdaptiveTuning)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteAutotuning);
            }

            if (specialFeature == PRINOZO.VirtualFitting.Features.Accessories.FavoriteButtonAction.AccessoryStartStop)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteStartAudio);
            }

            return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteProgramChange);

        }

        /// <summary>
        /// Virtual so a derived page can supply its own text for older firmware. It is read only
        /// for the StartStopAudioStream action.
        /// </summary>
        protected virtual string StartStopAccessoryStreamText
        {
            get
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_FavoriteStartAudioIfSupported);
            }
        }

        public string PairingInstructionText
        {
            get
            {
                if (string.IsNullOrEmpty(_pairingInstructionText))
                {
                    _pairingInstructionText = GetPairingInstructionText();
                }
                return _pairingInstructionText;
            }
        }


        public string PairingInstructionHeader { get; }

        /// <summary>
        /// Without CROS, the default pairing text is returned. Otherwise the sides are derived from
        /// the instrument. For a receiver on the left, transmitSide is left, so the program switch
        /// and power button strings use left and transmitSideString uses right. For any other CROS
        /// type on the left, transmitSide becomes right and the strings swap. transmitSideString
        /// always names the side opposite transmitSide. The three strings fill format placeholders
        /// 0, 1 and 2 in that order.
        /// </summary>
        protected virtual string GetPairingInstructionText()
        {
            var fittingInstrument = GetACurrentFittingInstrument();
            if (fittingInstrument.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.None)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_Pair_Default);
            }

            PRINOZO.Common.ComponentFramework.Data.Side transmitSide = fittingInstrument.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.RX
                ? fittingInstrument.Side
                : fittingInstrument.Side.GetOtherSide();

            var transmitSideString = (transmitSide == fittingInstrument.Side ? fittingInstrument.Side.GetOtherSide() : fittingInstrument.Side)
                == PRINOZO.Common.ComponentFramework.Data.Side.Left
                ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LeftAbbreviation)
                : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_RightAbbreviation);

            var programSwitchSideString = transmitSide == PRINOZO.Common.ComponentFramework.Data.Side.Left
                ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_LeftAbbreviation)
                : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_RightAbbreviation);

            var powerButtonString = transmitSide == PRINOZO.Common.ComponentFramework.Data.Side.Left
                ? DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisRemote_FrontSidePowerButton_Left)
                : DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_ParisRemote_FrontSidePowerButton_Right);

            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_Pair_CrosParisRemote),
                programSwitchSideString,
                powerButtonString,
                transmitSideString);
        }

        /// <summary>
        /// Matches the first check of GetPairingInstructionText: no CROS gives the default header,
        /// and any CROS type gives the remote-specific one.
        /// </summary>
        private string GetPairingInstructionHeader()
        {
            var fittingInstrument = GetACurrentFittingInstrument();
            if (fittingInstrument.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.None)
            {
                return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_PairHeader_Default);
            }

            return DeviceGuideTranslator.GetString(ProFitStringKeys.DeviceGuide_AudioInfo_PairHeader_CrosParisRemote);
             
        }
    }
}
