/*
 * Adds a single checkable "View Curve Data" item to the frequency-translation graph's context
 * menu. This happens on load, only while the testing setting is on, and at most once per instance.
 * The file also holds a helper that picks between normal and report data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using ProFit.Application.FittingViews.Graphing;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for FrequencyTranslationFittingGraph.xaml
    /// </summary>
    public partial class FrequencyTranslationFittingGraph : UserControl
    {
        bool _testMenuAdded = false;

        public FrequencyTranslationFittingGraph()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            AddAutomatedTestingMenuItems();
        }

        private void AddAutomatedTestingMenuItems()
        {
            // Unlike FittingGraph, the flag is checked before the app setting.
            if (_testMenuAdded == true)
                return;

            if (AutomatedTestingViewModel.AppSetting_EnableTestableCurves)
            {
                FittingGraphViewModel viewModel = this.DataContext as FittingGraphViewModel;
                // The separator keeps the test item apart from the menu's existing entries.
                _contextMenu.Items.Add(new Separator());
                var menuItem = new MenuItem
                {
                    Header = "View Curve Data",
                    IsCheckable = true,
                    IsChecked = false,
                    IsEnabled = true,
                    Command = viewModel.AutomatedTesting.DisplayCurveData
                };
                _contextMenu.Items.Add(menuItem);

                _testMenuAdded = true;
            }
        }
    }

    public static class ReportViewModelExtensions
    {
        /// <summary>
        /// Only one delegate is invoked. For example, when IsForReports is true, getReportData's
        /// result is returned and getData never runs, so the skipped delegate's side effects never
        /// happen.
        /// </summary>
        public static T GetData<T>(this ISupportMemorySpecificReports viewModel, Func<T> getData, Func<T> getReportData)
        {
            if (viewModel.CurrentMemoryIndexProvider.IsForReports)
                return getReportData();
            else
                return getData();
        }
    }
}
