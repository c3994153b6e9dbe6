/*
 * Code-behind for the fitting graph control. The constructor labels the legends of the soft,
 * average and loud curve min/max paths. The Loaded handler may add automated-testing items to the
 * graph grid's context menu. A mouse-down clears the curve and music-bar selections held by the
 * view model. The mouse and menu code only acts on a DataContext that is a FittingGraphViewModel,
 * whose curve, music-bar and AutomatedTesting members it uses directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using ProFit.Application.FittingViews.Graphing;
using ProFit.Framework.Components;
using ProFitStringEnums;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for FittingGraph.xaml
    /// </summary>
    public partial class FittingGraph : UserControl
    {
        /// <summary>
        /// Set once the test items are in the context menu, so that a second Loaded event on the
        /// same instance does not append a second copy of them.
        /// </summary>
        bool _testMenuAdded = false;
        public FittingGraph()
        {
            InitializeComponent();

            CreateGraphLegend();

            // Menu building is deferred to Loaded because it reads the view model from
            // DataContext, which is normally not yet in place while the constructor runs.
            this.Loaded += FittingGraph_Loaded;
        }

        void FittingGraph_Loaded(object sender, RoutedEventArgs e)
        {
            AddAutomatedTestingMenuItems();
        }

        /// <summary>
        /// If DataContext is null or not a FittingGraphViewModel, nothing happens. Otherwise every
        /// curve view model drops its selected indices and all music-bar selections are cleared, so
        /// one click leaves nothing selected.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            FittingGraphViewModel viewModel = this.DataContext as FittingGraphViewModel;
            if (viewModel != null)
            {
                viewModel.ResponseCurves.ForEachCurveViewModel(vm =>
                {
                    vm.ClearAllSelectedIndices();
                });
                viewModel.MusicBars.ClearAllSelections();
            }
        }

        /// <summary>
        /// Called from the constructor after InitializeComponent, because that call creates the
        /// curve controls whose MinMaxPath elements are labelled here.
        /// </summary>
        public void CreateGraphLegend()
        {
            // Each path's legend text is reset to null before the localized text is assigned
            // below.
            LegendHelper.SetLegendText(_responseCurves._softCurveControl.MinMaxPath, null);
            LegendHelper.SetLegendText(_responseCurves._averageCurveControl.MinMaxPath, null);
            LegendHelper.SetLegendText(_responseCurves._loudCurveControl.MinMaxPath, null);

            var softLegend = UITranslator.GetString(ProFitStringKeys.Fitting_Graph_LegendSoft);
            var averageLegend = UITranslator.GetString(ProFitStringKeys.Fitting_Graph_LegendAverage);
            var loudLegend = UITranslator.GetString(ProFitStringKeys.Fitting_Graph_LegendLoud);

            // The sort orders 200, 210 and 220 rank soft before average before loud. Every one of
            // the three paths is hidden from the report legend.
            LegendHelper.SetLegendText(_responseCurves._softCurveControl.MinMaxPath, softLegend);
            LegendHelper.SetLegendSortOrder(_responseCurves._softCurveControl.MinMaxPath, 200);
            LegendHelper.SetReportLegendVisibility(_responseCurves._softCurveControl.MinMaxPath, Visibility.Hidden);

            LegendHelper.SetLegendText(_responseCurves._averageCurveControl.MinMaxPath, averageLegend);
            LegendHelper.SetLegendSortOrder(_responseCurves._averageCurveControl.MinMaxPath, 210);
            LegendHelper.SetReportLegendVisibility(_responseCurves._averageCurveControl.MinMaxPath, Visibility.Hidden);

            LegendHelper.SetLegendText(_responseCurves._loudCurveControl.MinMaxPath, loudLegend);
            LegendHelper.SetLegendSortOrder(_responseCurves._loudCurveControl.MinMaxPath, 220);
            LegendHelper.SetReportLegendVisibility(_responseCurves._loudCurveControl.MinMaxPath, Visibility.Hidden);
        }

        /// <summary>
        /// Nothing is done unless the testing app setting is on. The flag check comes second, so
        /// the setting is read on every load.
        /// </summary>
        private void AddAutomatedTestingMenuItems()
        {
            if (AutomatedTestingViewModel.AppSetting_EnableTestableCurves)
            {
                if (_testMenuAdded == true)
                    return;
                FittingGraphViewModel viewModel = this.DataContext as FittingGraphViewModel;
                // If the grid or its context menu is null, these null-conditional calls add
                // nothing, but the flag below is still set, so later loads will not try again.
                _normalGraphsGrid?.ContextMenu?.Items.Add(new Separator());
                // Only this item is checkable, so it toggles the curve-data display. The four
                // select items below just run their commands.
                var menuItem = new MenuItem
                {
                    Header = "View Curve Data",
                    IsCheckable = true,
                    IsChecked = false,
                    IsEnabled = true,
                    Command = viewModel.AutomatedTesting.DisplayCurveData
                };
                _normalGraphsGrid?.ContextMenu?.Items.Add(menuItem);

                var selectSoftCurveMenuItem = new MenuItem
                {
                    Header = "Select Soft Curve",
                    IsCheckable = false,
                    IsChecked = false,
                    IsEnabled = true,
                    Command = viewModel.AutomatedTesting.SelectSoftCurve
                };
                _normalGraphsGrid?.ContextMenu?.Items.Add(selectSoftCurveMenuItem);

                var selectAverageCurveMenuItem = new MenuItem
                {
                    Header = "Select Average Curve",
                    IsCheckable = false,
                    IsChecked = false,
                    IsEnabled = true,
                    Command = viewModel.AutomatedTesting.SelectAverageCurve
                };
                _normalGraphsGrid?.ContextMenu?.Items.Add(selectAverageCurveMenuItem);

                var selectLoudCurveMenuItem = new MenuItem
                {
                    Header = "Select Loud Curve",
                    IsCheckable = false,
                    IsChecked = false,
                    IsEnabled = true,
                    Command = viewModel.AutomatedTesting.SelectLoudCurve
                };
                _normalGraphsGrid?.ContextMenu?.Items.Add(selectLoudCurveMenuItem);

                var selectMaxOutputCurveMenuItem = new MenuItem
                {
                    Header = "Select Max Output Curve",
                    IsCheckable = false,
                    IsChecked = false,
                    IsEnabled = true,
                    Command = viewModel.AutomatedTesting.SelectMaxOutputCurve
                };
                _normalGraphsGrid?.ContextMenu?.Items.Add(selectMaxOutputCurveMenuItem);

                // Marks the work done for this instance. The items stay in the menu for the rest
                // of the control's life.
                _testMenuAdded = true;
            }
        }
    }
}
