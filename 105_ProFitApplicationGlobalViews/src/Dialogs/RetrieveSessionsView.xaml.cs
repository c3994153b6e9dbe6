/*
 * Code-behind for the session retrieval view; key presses are forwarded to the view model, which
 * must be the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public partial class RetrieveSessionsView : UserControl
    {
        public RetrieveSessionsView()
        {
            this.InitializeComponent();
        }


        private void RetrieveSessionsView_OnKeyDown(object sender, KeyEventArgs e)
        {
            (base.DataContext as RetrieveSessionsViewModel).ProcessKeystroke(e);
        }
    }
}
