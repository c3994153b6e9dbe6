/*
 * A list of preset features shown as one group, carrying a navigation command, tooltip and
 * automation label that are set once at construction and then exposed read-only.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
  internal class FittingSummaryPresetFeatureGroup : List<IFittingSummaryPresetFeature>
  {
    public FittingSummaryPresetFeatureGroup(
      ICommand navigationCommand,
      string toolTip,
      string automationLabel)
    {
      this.NavigationCommand = navigationCommand;
      this.NavigationToolTip = toolTip;
      this.AutomationLabel = automationLabel;
    }

    public ICommand NavigationCommand { get; }

    public string NavigationToolTip { get; }

    public string AutomationLabel { get; }
  }
}
