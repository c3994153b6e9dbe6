/*
 * Code-behind for the review-and-confirm view; it only loads its XAML, and the view model supplies
 * all data and commands.
 */
using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// Interaction logic for ProHearReviewAndConfirmView.xaml
    /// </summary>
    public partial class ProHearReviewAndConfirmView : UserControl
    {
        public ProHearReviewAndConfirmView()
        {
            InitializeComponent();
        }
    }
}
