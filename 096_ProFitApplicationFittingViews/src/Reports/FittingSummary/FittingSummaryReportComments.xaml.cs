/*
 * Pairs a XAML view's code-behind, which only loads its markup, with a view model that MEF builds
 * anew for each import and that reads the stored fitting comments once, when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

namespace ProFit.Application.FittingViews.Reports.FittingSummary
{
    /// <summary>
    /// Interaction logic for FittingSummaryReportComments.xaml
    /// </summary>
    public partial class FittingSummaryReportComments
    {
        public FittingSummaryReportComments()
        {
            InitializeComponent();
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FittingSummaryReportCommentsViewModel : Controls.General.WPF.ViewModelBase
    {
        [ImportingConstructor]
        public FittingSummaryReportCommentsViewModel(IFittingCommentsStorageService fittingCommentsStorageService)
            :base(null)
        {
            // Read once here, and the auto-property raises no change notice, so later edits in the
            // storage service show only in a newly created instance.
            Comments = fittingCommentsStorageService.FittingComments;
        }

        public string Comments { get; private set; }
    }
}
