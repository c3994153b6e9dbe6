/*
 * Code-behind for the fine-tuning view that forwards slider data-tracking events to its view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.FineTuning
{
    public partial class FineTuningView
    {
        public FineTuningView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a FineTuningViewModel, otherwise the cast throws.
        /// </summary>
        private void BinauralAdjustmentSlider_SliderEvent(string dataTrackingKey)
        {
            ((FineTuningViewModel)DataContext).LogDataTrackingEvent(dataTrackingKey);
        }
    }
}
