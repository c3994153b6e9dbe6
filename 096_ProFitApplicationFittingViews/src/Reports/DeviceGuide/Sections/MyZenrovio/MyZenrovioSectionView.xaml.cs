using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Controls;

using PRINOZO.VirtualFitting.Features.EmergencyManagement;

using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;

using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.MyZenrovio
{
    /// <summary>
    /// Interaction logic for MyZenrovioSectionView.xaml
    /// </summary>
    public partial class MyZenrovioSectionView : UserControl
    {
        public MyZenrovioSectionView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// MVVM View Model for the Device Guide MyZenrovio section.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [SuppressMessage("Style", "S101:Rename class to not use acronym", Justification = "My Zenrovio is an app name")]
    public class MyZenrovioSectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// Backing property for the <see cref="TruLinkText"/> property
        /// </summary>
        private string _truLinkText;

        private string _truLinkHeaderText;

        /// <summary>
        /// Backing property for the <see cref="RemoteProgrammingTokenAvailable"/> property
        /// </summary>
        private bool _remoteProgrammingTokenAvailable;

        /// <summary>
        /// Backing property for the <see cref="RemoteProgrammingToken"/> property
        /// </summary>
        private string _remoteProgrammingToken;

        /// <summary>
        /// MEF constructor
        /// </summary>
        [ImportingConstructor]
        public MyZenrovioSectionViewModel(IFittingViewModelContext context,
            ConfigurationPanelViewModel configurationPanelViewModel,
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel,
            LEAudioAccessoriesViewModel leAudioAccessoriesViewModel,
            FittingViews.Indicators.IndicatorsViewModel indicatorsViewModel)
            : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        /// <summary>
        /// The section is shown when MyZenrovio or TruLink is supported.
        /// </summary>
        public override bool IsAvailable => SupportsMyZenrovio || SupportsTruLink;

        /// <summary>
        /// Additional text that will appear near the top of the View if TruLink is supported
        /// </summary>
        public string TruLinkText
        {
            get
            {
                return _truLinkText;
            }
            set
            {
                SetProperty(ref _truLinkText, value);
            }
        }

        /// <summary>
        /// Additional text that will appear at the top of the View if TruLink is supported
        /// </summary>
        public string TruLinkHeaderText
        {
            get
            {
                return _truLinkHeaderText;
            }
            set
            {
                SetProperty(ref _truLinkHeaderText, value);
            }
        }

        /// <summary>
        /// Indicates that the Remote Programming Token is available to the Pro or patient
        /// </summary>
        public bool RemoteProgrammingTokenAvailable
        {
            get
            {
                return _remoteProgrammingTokenAvailable;
            }
            set
            {
                SetProperty(ref _remoteProgrammingTokenAvailable, value);
            }
        }

        /// <summary>
        /// Token used by the Pro or patient to match with a Remote Programming Session
        /// </summary>
        public string RemoteProgrammingToken
        {
            get
            {
                return _remoteProgrammingToken;
            }
            set
            {
                SetProperty(ref _remoteProgrammingToken, value);
            }
        }

        /// <summary>
        /// The TruLink text is rebuilt every time the section is activated, so it reflects the
        /// current fall-detection state and token.
        /// </summary>
        protected override void SetActive()
        {
            // Let the base configuration initialize the viewmodel indicator, et al
            base.SetActive();

            if (SupportsTruLink)
            {
                StringBuilder truLinkText = new StringBuilder();
                // The header and description choose between the MyZenrovio and Pro Connect wording
                // depending on MyZenrovio support.
                var header = SupportsMyZenrovio ?
                    ProFitStringKeys.GENERAL_TRULINK_MYZENROVIO_HEADER :
                    ProFitStringKeys.GENERAL_TRULINK_FOR_PRO_CONNECT_HEADER;

                TruLinkHeaderText = DeviceGuideTranslator.GetString(header);

                var key = SupportsMyZenrovio ?
                    ProFitStringKeys.DEVICEGUIDE_TRULINK_HEADING_MYZENROVIO_DESCRIPTION :
                    ProFitStringKeys.DEVICEGUIDE_TRULINK_HEADING_PROCONNECT_DESCRIPTION;
                // The description string is a format string whose single placeholder receives the
                // marketed product series name.
                truLinkText.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(key), GetTruLinkDeviceName()));

                // The emergency-management heading is added when fall detection is enabled on
                // either side.
                if (IsAutomaticFallDetectionEnabled)
                {
                    truLinkText.AppendLine();
                    truLinkText.AppendLine(DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_TRULINK_GENERAL_SECTIONHEADING_EMERGENCYMANAGEMENT));
                }

                // The token is published only when it is available; otherwise
                // RemoteProgrammingToken keeps its earlier value, and only the Available flag is
                // reset.
                string remoteProgramingToken;
                RemoteProgrammingTokenAvailable = IsRemoteProgrammingTokenAvailable(out remoteProgramingToken);
                if (RemoteProgrammingTokenAvailable)
                {
                    truLinkText.AppendLine();
                    // The message-body format string takes the token label caption as its
                    // placeholder; the token itself is exposed through RemoteProgrammingToken.
                    truLinkText.AppendLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_TRULINK_GENERAL_SECTIONHEADING_MESSAGE_BODY), DeviceGuideTranslator.GetString(ProFitStringKeys.DEVICEGUIDE_REMOTEPROGRAMMING_TOKEN_LABEL_CAPTION)));
                    RemoteProgrammingToken = remoteProgramingToken;
                }

                TruLinkText = truLinkText.ToString();
            }
        }

        private string GetTruLinkDeviceName()
        {
            // The first supported instrument is taken, so this throws when there are no supported
            // instruments.
            return Framework.Utils.NGTranslationUtils.GetMarketedProductSeries(Framework.Utils.NGDataUtils.GetMarketedConfiguration(SupportedInstruments.First().MarketedHearingAidController.MarketedHearingAidConfigurationKey));
        }

        private bool IsAutomaticFallDetectionEnabled
        {
            get
            {
                // Fall detection counts as enabled when it is on for either side; a missing
                // feature is treated as off.
                return Instruments.Either((fi, side) => fi.VirtualHearingAid?.GetComponent<IEmergencyManagementFeature>()?.IsFallDetectionEnabled.Position ?? false);
            }
        }

        /// <summary>
        /// Checks CloudInformation in both FittingInstruments to see if a RemoteProgrammingToken exists
        /// </summary>
        /// <param name="remoteProgrammingToken">The token for client communications with the patient, if available, null otherwise</param>
        /// <returns>True, if the remote programming token is available, false, otherwise</returns>
        private bool IsRemoteProgrammingTokenAvailable(out string remoteProgrammingToken)
        {
            // The left token takes priority, and the right side is consulted only when the left
            // one is null or empty.
            remoteProgrammingToken = LeftFI.CloudInformation?.RemoteProgrammingToken;

            if (string.IsNullOrEmpty(remoteProgrammingToken))
            {
                remoteProgrammingToken = RightFI.CloudInformation?.RemoteProgrammingToken;
            }

            return !string.IsNullOrEmpty(remoteProgrammingToken);
        }
    }
}
