/*
 * Produces the numbered "tips for success" lines for the device guide from the user's report
 * preferences. The tips are read once in the constructor, and only those marked for inclusion that
 * have non-blank text are kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.TipsForSuccess
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TipsForSuccessSectionViewModel : DeviceGuideSectionViewModel
    {
        [ImportingConstructor]
        public TipsForSuccessSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel, SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel) : base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
            // Built once here, so later preference edits are not reflected in this instance.
            TipsForSuccess = BuildTipsForSuccess();
        }

        protected virtual IEnumerable<string> BuildTipsForSuccess()
        {
            var deviceGuideTab = new DeviceGuideTabUserPreferencesFacade();
            List<string> deviceGuideTips = new List<string>();

            // Tips will be numbered and the number preceeds the text
            int tipCount = 1;

            // Base name of the strings
            string baseKeyName = "Inspire_Main_Dialogs_UserPreferences_ReportsTabPage_DeviceGuideTip";

            // Loop on all possible tips
            for (int i = 0; i < deviceGuideTab.TipsForSuccess.Count(); i++)
            {
                var tip = deviceGuideTab.TipsForSuccess.ElementAt(i);
                if (tip.Include && !string.IsNullOrWhiteSpace(tip.Text))
                { 
                    string stringKeyName = baseKeyName + (i+1).ToString();
                    // If it's a default note, get the string from FitPro
                    string text = tip.Text == UITranslator.GetString(stringKeyName) ? DeviceGuideTranslator.GetProFitString(stringKeyName) : tip.Text;
                    // Each line gets its number, a period and two spaces, and tipCount then
                    // increases only for kept tips, so the numbering has no gaps.
                    deviceGuideTips.Add(tipCount.ToString() + ".  " + text);
                    tipCount++;
                }
            }

            return deviceGuideTips.AsEnumerable();
        }

        /// <summary>
        /// The private setter is assigned only from the constructor.
        /// </summary>
        public IEnumerable<string> TipsForSuccess { get; private set; }
    }
}
