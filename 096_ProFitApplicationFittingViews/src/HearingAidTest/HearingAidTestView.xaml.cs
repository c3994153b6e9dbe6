/*
 * Holds the code-behind for the hearing aid test view and a multi-value converter that decides
 * whether a per-side test mode indicator is visible. The converter reads a
 * BinauralHearingAidTestMode and the current fitting side from its bindings. It then calls
 * ShowSideIndicator with its own configured indicator side and mode.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// Interaction logic for HearingAidTestView.xaml
    /// </summary>
    public partial class HearingAidTestView : UserControl
    {
        public HearingAidTestView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Converter to determine test mode indicator display.
    /// </summary>
    public class TestModeToSideIndicatorVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// These are set on each converter instance, so each instance answers for one indicator
        /// side and one mode.
        /// </summary>
        public ProFit.Framework.Components.FittingSide IndicatorSide { get; set; }
        public HearingAidTestMode Mode { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be the binaural mode and values[1] the current side. A null or
            // wrongly typed value collapses the indicator instead of throwing.
            var mode = values[0] as BinauralHearingAidTestMode;
            if (mode == null || !(values[1] is ProFit.Framework.Components.FittingSide))
                return Visibility.Collapsed;

            var side = (ProFit.Framework.Components.FittingSide) values[1];
            if (mode.ShowSideIndicator(side, this.IndicatorSide, this.Mode))
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion works in one direction only; binding back throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
