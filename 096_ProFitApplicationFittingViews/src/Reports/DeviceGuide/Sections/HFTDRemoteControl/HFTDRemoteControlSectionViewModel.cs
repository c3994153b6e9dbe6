/*
 * Device Guide section for the HFTD remote control. It adds nothing to its base class except its
 * own rule for when the section is available, read from the shared configuration panel view model.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.HFTDRemoteControl
{
    /// <summary>
    /// Non-shared MEF export, so each import gets a new instance.
    /// </summary>
    [Export][PartCreationPolicy(CreationPolicy.NonShared)]
    public class HFTDRemoteControlSectionViewModel : DeviceGuideSectionViewModel
    {
        [ImportingConstructor]
        public HFTDRemoteControlSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel, SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel) : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        public override bool IsAvailable
        {
            get
            {
                // All three conditions must hold: either side supports T2, the supported T2 remote
                // type is HFTD, and T2 is checked on at least one side. For example, T2 supported
                // with HFTD but neither side checked gives false, and the section is not
                // available.
                return
                    _configurationPanelViewModel.EitherT2Supported
                    && _configurationPanelViewModel.SupportedT2RemoteType == T2RemoteControlType.HFTD
                    && (_configurationPanelViewModel.LeftT2Checked || _configurationPanelViewModel.RightT2Checked);
            }
        }
    }
}
