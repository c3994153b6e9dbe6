/*
 * Code-behind for a XAML user control that only loads its markup when it is constructed.
 */
namespace ProFit.Application.FittingViews.FineTuning
{
    public partial class FineTuningVolumeControl
    {
        public FineTuningVolumeControl()
        {
            InitializeComponent();
        }
    }
}
