/*
 * Code-behind for the QuickFit control that reports clicks to data tracking and forwards hover
 * state to the view model. Named button handlers send fixed control names. Controls identified by
 * UID are tracked through a WpfHelper created on first render. Every report includes whether the
 * view model is streaming. Mouse enter and leave on up/down controls set or clear the view model's
 * hover state.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Controls.WPF.WPFHelper;
using ProFit.DataTracking;

namespace ProFit.Application.FittingViews.QuickFit
{
	/// <summary>
	/// Interaction logic for QuickFitView.xaml
	/// </summary>
	public partial class QuickFitView : UserControl
	{
		/// <summary>
		/// Stays null until the first OnRender, which creates and configures it.
		/// </summary>
		private WpfHelper _wpfHelper;

		public QuickFitView()
		{
			InitializeComponent();
		}


		/// <summary>
		/// False when the DataContext is not a QuickFitViewModel or its IsStreaming is false.
		/// </summary>
		private bool IsStreaming
		{
			get { return (DataContext as QuickFitViewModel)?.IsStreaming == true; }
		}

		private void ExperienceManager_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			TrackData.QuickFitControlClicked("Experience Manager", IsStreaming);
		}

		private void AFIButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			TrackData.QuickFitControlClicked("AFI", IsStreaming);
		}

		private void SelfCheckButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			TrackData.QuickFitControlClicked("Self Check", IsStreaming);
		}

		private void UserControlsButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			TrackData.QuickFitControlClicked("User Controls", IsStreaming);
		}

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // OnRender can run many times, so this null check makes the setup run once. The UIDs
            // are registered before EnumVisual scans the visual tree for them.
            if (_wpfHelper == null)
            {
                _wpfHelper = new WpfHelper();
                _wpfHelper.ControlClicked += _dataTrackingWpfHelper_ControlClicked;
                _wpfHelper.AddControlUIDToTrack("quickFit_occlusionAdjustmentControl");
                _wpfHelper.AddControlUIDToTrack("quickFit_lowFrequencyGainAdjustmentControl");
                _wpfHelper.AddControlUIDToTrack("quickFit_maxOutputAdjustmentControl");
                _wpfHelper.AddControlUIDToTrack("quickFit_highFrequencyGainAdjustmentControl");
                _wpfHelper.AddControlUIDToTrack("quickFit_overallGainAdjustmentControl");
                _wpfHelper.EnumVisual(this); //Parse through and find all elements that need to be linked to UIDs to track. 
            }
        }

        /// <summary>
        /// Reports the ControlID that the helper holds for the clicked control.
        /// </summary>
        private void _dataTrackingWpfHelper_ControlClicked(object sender, System.EventArgs e)
        {
            TrackData.QuickFitControlClicked(_wpfHelper.ControlID, IsStreaming);
        }

        /// <summary>
        /// Does nothing when the DataContext is not a QuickFitViewModel. Otherwise it passes the
        /// sender's attached binaural adjustment context to the view model.
        /// </summary>
        private void UpDownSingleContextControl_MouseEnter(object sender, MouseEventArgs e)
        {
            var vm = DataContext as QuickFitViewModel;
            if (vm != null)
            {
                var binauralAdjustmentContext = ProFit.Controls.General.WPF.AdjustmentBinding.GetBinauralAdjustmentContext((sender as System.Windows.DependencyObject));
                vm.UpdateHoverState(binauralAdjustmentContext);
            }
        }

        private void UpDownSingleContextControl_MouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as QuickFitViewModel)?.ClearHoverState();
        }
    }
}
