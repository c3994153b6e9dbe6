/*
 * Turns a left-button release on a detected-programmer tile into a selection toggle on the
 * DetectedProgrammerViewModel set as its DataContext; any other DataContext makes the click do
 * nothing.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// Interaction logic for DetectedProgrammerControl.xaml
    /// </summary>
    public partial class DetectedProgrammerControl : UserControl
    {
        public DetectedProgrammerControl()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is DetectedProgrammerViewModel viewModel)
            {
                // A programmer that is not available for use is forced to unselected, which
                // matches the coercion the view model's IsSelected setter applies on its own.
                if (viewModel.AvailableForUse)
                {
                    viewModel.IsSelected = !viewModel.IsSelected; // Toggel between checked and unchecked
                }
                else
                {
                    viewModel.IsSelected = false;
                }
            }
        }
    }
}
