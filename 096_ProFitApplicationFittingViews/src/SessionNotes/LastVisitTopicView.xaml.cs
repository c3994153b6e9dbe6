/*
 * Code-behind for the last-visit topic view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.SessionNotes
{
    /// <summary>
    /// Interaction logic for LastVisitTopicView.xaml
    /// </summary>
    public partial class LastVisitTopicView : UserControl
    {
        public LastVisitTopicView()
        {
            InitializeComponent();
        }
    }
}
