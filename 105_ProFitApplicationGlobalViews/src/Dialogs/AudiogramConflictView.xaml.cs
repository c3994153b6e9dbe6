using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for AudiogramConflictView.xaml.  Display to user when 2 audiograms
    /// conflict with each other.
    /// </summary>
    public partial class AudiogramConflictView : UserControl
    {
        /// <summary>
        /// Its content is defined entirely in XAML; no behaviour is set here.
        /// </summary>
        public AudiogramConflictView()
        {
            InitializeComponent();
        }
    }
}
