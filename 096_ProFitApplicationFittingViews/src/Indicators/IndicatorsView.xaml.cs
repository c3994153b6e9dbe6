/*
 * Code-behind that turns mouse clicks into switches between the global indicator display and the
 * individual indicators. It does this by setting the view model's ShowGlobalIndicators flag and
 * the selection of the composite indicators, and it casts DataContext to IndicatorsViewModel
 * without checking.
 */
using ProFit.Framework.Components;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for IndicatorsView.xaml
    /// </summary>
    public partial class IndicatorsView : UserControl
    {
        public IndicatorsView()
        {
            InitializeComponent();
        }

        #region Private Event Handler Methods

        /// <summary>
        /// A click on an individual indicator always leaves the global display. The indicator is
        /// selected only when it has a fitting side, so one with FittingSide.None stays unselected.
        /// </summary>
        private void IndividualIndicator_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((IndicatorsViewModel)DataContext).ShowGlobalIndicators = false;

            var indicator = ((FrameworkElement)sender).DataContext as CompositeIndicatorViewModel;
            if (indicator != null && indicator.AvailableSide != FittingSide.None)
            {
                indicator.IsSelected = true;
            }
        }

        #endregion

        #region Event Handler Methods

        private void GlobalIndicator_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (IndicatorsViewModel) DataContext;

            viewModel.ShowGlobalIndicators = true;
            // Clears the active composite indicator's selection so that no individual indicator
            // stays highlighted while the global indicators are shown.
            if (viewModel.CompositeIndicatorContainerViewModel.ActiveIndicator != null)
            {
                viewModel.CompositeIndicatorContainerViewModel.ActiveIndicator.IsSelected = false;
            }
        }
        #endregion
    }
}
