/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML layout via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    /// <summary>
    /// Interaction logic for AcousticModelUpdatedView.xaml
    /// </summary>
    public partial class AcousticModelUpdatedView : UserControl
    {
        public AcousticModelUpdatedView()
        {
            InitializeComponent();
        }
    }
}
