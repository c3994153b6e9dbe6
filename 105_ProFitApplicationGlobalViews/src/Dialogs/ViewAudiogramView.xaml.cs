/*
 * Code-behind for the audiogram view. It exposes the right and left graph controls named in XAML
 * as read-only properties and stops double-clicks on the audiogram button from travelling further
 * as routed events.
 */
using ProFit.Application.FittingViews.Graphing;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public partial class ViewAudiogramView : UserControl
    {
        public ViewAudiogramView()
        {
            InitializeComponent();
        }

        private void aud_button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //prevent events from being forwarded to Application.GlobalViews.ApplicationViewModel.Current_PreviewMouseDoubleClick
            e.Handled = true;
        }

        /// <summary>
        /// The getters return the fields generated from the XAML names, so callers get the same
        /// graph instances the view displays.
        /// </summary>
        public GraphControl RightGraphControl
        {
            get { return _rightGraphControl; }
        }

        public GraphControl LeftGraphControl
        {
            get { return _leftGraphControl; }
        }
    }
}
