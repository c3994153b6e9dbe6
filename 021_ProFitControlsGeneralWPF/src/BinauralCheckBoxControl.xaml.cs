using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// Interaction logic for BinauralCheckBoxControl.xaml
	/// </summary>
	public partial class BinauralCheckBoxControl : UserControl
	{
		// True to center the label above the checkboxes, or false to have the label
		// above the left checkbox.  You would generally want this to be true only
		// if the checkboxes are in a vertical orientation.
		public static readonly DependencyProperty CenterOnMonauralProperty = DependencyProperty.Register("CenterOnMonaural", typeof(bool), typeof(BinauralCheckBoxControl), new UIPropertyMetadata(true));

		/// <summary>
		/// Defaults to Both, so both ears are enabled unless a side is set.
		/// </summary>
		public static readonly DependencyProperty EnabledSideProperty = DependencyProperty.Register("EnabledSide", typeof(FittingSide), typeof(BinauralCheckBoxControl), new UIPropertyMetadata(FittingSide.Binaural));

		public static readonly DependencyProperty IsLabelDisplayedProperty = DependencyProperty.Register("IsLabelDisplayed", typeof(bool), typeof(BinauralCheckBoxControl), new UIPropertyMetadata(false));

		public BinauralCheckBoxControl()
		{
			InitializeComponent();
		}

		public bool CenterOnMonaural
		{
			get { return (bool)GetValue(CenterOnMonauralProperty); }
			set { SetValue(CenterOnMonauralProperty, value); }
		}

		public FittingSide EnabledSide
		{
			get { return (FittingSide)GetValue(EnabledSideProperty); }
			set { SetValue(EnabledSideProperty, value); }
		}

		public bool IsLabelDisplayed
		{
			get { return (bool)GetValue(IsLabelDisplayedProperty); }
			set { SetValue(IsLabelDisplayedProperty, value); }
		}

		// The text is clickable to set the button pressed, in much the way that a 
		// label is tied to a check box in a desktop app.
		private void Label_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The label's own DataContext is toggled, so it only has an effect when that context
			// is an IBooleanAdjustmentViewModel.
			var boundLabel = (FrameworkElement)sender;

			// A disabled label must not change the setting, mirroring how a disabled check box
			// ignores clicks.
			if (boundLabel.IsEnabled)
			{
				var vm = boundLabel.DataContext as IBooleanAdjustmentViewModel;

				if (vm != null)
				{
					vm.IsSelected = !vm.IsSelected;
				}
			}
		}

		/// <summary>
		/// Shared by both checkboxes and the label; the preview flag goes to whichever view model
		/// the hovered element carries.
		/// </summary>
		private void GraphicButton_MouseEnter(object sender, MouseEventArgs e)
		{
			var vm = ((FrameworkElement)sender).DataContext as IBooleanAdjustmentViewModel;
			if(vm != null)
			{
				vm.IsPreviewed = true;
			}
		}

		/// <summary>
		/// Clears the flag set on enter, so previewing lasts only while the pointer is over the
		/// element.
		/// </summary>
		private void GraphicButton_MouseLeave(object sender, MouseEventArgs e)
		{
			var vm = ((FrameworkElement)sender).DataContext as IBooleanAdjustmentViewModel;
			if(vm != null)
			{
				vm.IsPreviewed = false;
			}
		}

		private void containerGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The grid's DataContext is checked rather than the event's new value, so any other
			// context type leaves the checkboxes with whatever binding they already had.
			var binauralViewModel = this.containerGrid.DataContext as BinauralBooleanAdjustmentCompositeViewModel;
			if(binauralViewModel != null)
			{
				// Both checkboxes share one two-way binding through the grid's DataContext, so
				// hovering either side previews the binaural setting as a whole.
				var binding = new Binding("DataContext.IsPreviewed")
				{
					ElementName = "containerGrid",
					Mode = BindingMode.TwoWay
				};
				
				_rightCheckbox.SetBinding(PreviewableCheckbox.IsPreviewedProperty, binding);
				_leftCheckbox.SetBinding(PreviewableCheckbox.IsPreviewedProperty, binding);
			}
		}
	}
}
