using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.IndicatorsSection
{
    /// <summary>
    /// The indicators section's panel of the user controls accordion; like the power-on delay panel beside it, it
    /// holds no elements of its own (the indicators are set on the indicators screen).
    /// </summary>
    public class IndicatorsPanel : UserControl
    {
    }
}
