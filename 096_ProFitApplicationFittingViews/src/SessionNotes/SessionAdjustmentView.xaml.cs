/*
 * Code-behind for the session adjustment view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.SessionNotes
{
    /// <summary>
    /// Interaction logic for SessionAdjustmentView.xaml
    /// </summary>
    public partial class SessionAdjustmentView : UserControl
    {
        public SessionAdjustmentView()
        {
            InitializeComponent();
        }
    }
}
