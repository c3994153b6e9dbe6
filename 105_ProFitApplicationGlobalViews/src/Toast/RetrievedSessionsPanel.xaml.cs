/*
 * Code-behind for a panel that lists fitting sessions. Two dependency properties toggle the side
 * buttons and the title area. Double-clicking a list item selects that session in whichever dialog
 * view model is the DataContext, then runs that view model's confirming command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Dialogs;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for RetrievedSessionsPanel.xaml
    /// </summary>
    public partial class RetrievedSessionsPanel : UserControl
    {
        public RetrievedSessionsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false. The callback fires only when the value changes, so sideButtons keeps
        /// the visibility set in its markup until this property first becomes true.
        /// </summary>
        public static readonly DependencyProperty ShowSideButtonsProperty = DependencyProperty.Register("ShowSideButtons", typeof(bool), typeof(RetrievedSessionsPanel), new UIPropertyMetadata(false, OnShowSideButtonsChanged));

        public bool ShowSideButtons
        {
            get { return (bool)GetValue(ShowSideButtonsProperty); }
            set { SetValue(ShowSideButtonsProperty, value); }
        }

        private static void OnShowSideButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RetrievedSessionsPanel).sideButtons.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(RetrievedSessionsPanel), new UIPropertyMetadata(true, OnShowTitleChanged));

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        private static void OnShowTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisObj = (d as RetrievedSessionsPanel);

            thisObj.titleTextBlock.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            // Showing the title reserves 54 units above and below the main grid, and hiding it
            // removes all margin.
            thisObj.mainGrid.Margin = (bool)e.NewValue ? new Thickness(0, 54, 0, 54) : new Thickness(0);
        }

        private void SessionInfoControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FittingSessionViewModel selectedSession = (sender as ListBoxItem).DataContext as FittingSessionViewModel;

            // SessionConnectViewModel is checked first and returns early, so
            // RetrieveSessionsViewModel is tried only when the DataContext is not a
            // SessionConnectViewModel. With neither type, the double-click does nothing.
            var vm = DataContext as SessionConnectViewModel;
            if (vm != null)
            {
                // The selection is set before the command runs so that the command acts on the
                // clicked session.
                vm.SelectedSession = selectedSession;
                vm.ViewSessionCommand.Execute(null);
                return;
            }
            var rvm = DataContext as RetrieveSessionsViewModel;
            if (rvm != null)
            {
                rvm.SelectedSession = selectedSession;
                rvm.OkCommand.Execute(null);
            }
        }
    }
}
