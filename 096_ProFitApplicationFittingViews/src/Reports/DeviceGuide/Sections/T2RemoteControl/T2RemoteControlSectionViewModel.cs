/*
 * Describes the T2 remote control section of the device guide. Availability and the instruction
 * steps are read from the configuration panel and the translator each time they are requested, so
 * nothing is cached between reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Controls.General.WPF;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.T2RemoteControl
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class T2RemoteControlSectionViewModel : DeviceGuideSectionViewModel
    {
        [ImportingConstructor]
        public T2RemoteControlSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel, SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel) : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel) { }

        /// <summary>
        /// Exposes the base's configuration panel so the view can bind to its T2 settings.
        /// </summary>
        public ConfigurationPanelViewModel ConfigurationPanelViewModel
        {
            get
            {
                return _configurationPanelViewModel;
            }
        }
        /// <summary>
        /// Evaluated on every read. Three things are required: T2 must be supported on some side,
        /// the supported remote type must be TwoByTwoPressardPress, and at least one side must have
        /// T2 checked. A single checked side is enough.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return _configurationPanelViewModel.EitherT2Supported
                     && _configurationPanelViewModel.SupportedT2RemoteType == T2RemoteControlType.TwoByTwoPressardPress
                     && (_configurationPanelViewModel.LeftT2Checked || _configurationPanelViewModel.RightT2Checked);
            }
        }

        /// <summary>
        /// Returns two rows, each pairing two translated steps: step 1 with step 2, and step 3 with
        /// step 4. A new list is built on each read, so the current translations are used every
        /// time.
        /// </summary>
        public virtual IEnumerable<Tuple<string, string>> Instructions
        {
            get
            {
                return new List<Tuple<string, string>>
                {
                    Tuple.Create<string, string>(DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_T2RemoteInstructionsStep1),
                                                 DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_T2RemoteInstructionsStep2)),
                    Tuple.Create<string, string>(DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_T2RemoteInstructionsStep3),
                                                 DeviceGuideTranslator.GetString(ProFitStringKeys.Inspire_Main_Dialogs_AccessoriesDialog_T2RemoteInstructionsStep4))
                };
            }
        }
    }
}
