/*
 * Holds the max stable gain bar panel, whose content is all in XAML. It also defines a one-way
 * multi-value converter that formats two bound doubles into a translated tooltip. ConvertBack is
 * not supported.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;
    using common = ProFit.Framework.Components;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using ProFitStringEnums;

    /// <summary>
    /// Interaction logic for MaxStableGainBars.xaml.cs
    /// </summary>
    public partial class MaxStableGainBars : GraphItemsPanel
    {
        public MaxStableGainBars()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Converts union of frequency band heights to tooltip
    /// </summary>
    public class FrequencyHeightToToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] is the feedback potential and values[1] is the gain margin. A missing
                // element or a value that is not a boxed double throws, and the empty catch then
                // returns an empty tooltip.
                var feedbackPotential = (double)values[0];
                var gainMargin = (double)values[1];

                // Formatting with the invariant culture renders the numbers with a period as
                // decimal separator, whatever the UI culture is.
                return string.Format(CultureInfo.InvariantCulture, common.UITranslator.GetString(ProFitStringKeys.MaxGain_Messages_GainMarginFeedbackPotential), feedbackPotential, gainMargin);
            }
            catch { }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
