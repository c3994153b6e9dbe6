/*
 * Code-behind for a radio-button style option list whose items are bound to option choices through
 * DataContext. Mouse enter and leave switch the choice's selection preview on and off, and the
 * hover behavior's flag sets whether the external description shows. A click, or a mouse down on
 * the label, selects the choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Controls.General.WPF;
using ProFit.Controls.General.WPF.Behaviors;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
	/// <summary>
	/// Interaction logic for FrequencyTranslationOptionRadioButtonUserControl.xaml
	/// </summary>
	public partial class FrequencyTranslationOptionRadioButtonUserControl : UserControl
	{
		public FrequencyTranslationOptionRadioButtonUserControl()
		{
			InitializeComponent();
		}

		void Label_MouseDown(object sender, MouseButtonEventArgs e)
		{
			HandleClick(sender);
		}

		void OptionFrameworkElement_MouseEnter(object sender, MouseEventArgs e)
		{
			FrameworkElement slider = sender as FrameworkElement;
			// Elements whose DataContext is not an option choice are ignored.
			var choice = slider.DataContext as IOptionAdjustmentChoice;

			if (choice != null)
			{
				choice.IsSelectionPreviewed = true;
			}
		}

		void OptionFrameworkElement_MouseLeave(object sender, MouseEventArgs e)
		{
			FrameworkElement slider = sender as FrameworkElement;
			var choice = slider.DataContext as IOptionAdjustmentChoice;

			if (choice != null)
			{
				choice.IsSelectionPreviewed = false;
			}
		}

		void OptionFrameworkElement_Click(object sender, RoutedEventArgs e)
		{
			HandleClick(sender);
		}

		void OptionFrameworkElement_MouseHoverChanged(object sender, RoutedEventArgs e)
		{
			if (((FrameworkElement) sender).DataContext is IOptionAdjustmentChoice)
			{
				// Reads the attached hover flag from MouseHoverBehavior and copies it to the
				// choice.
				var isMouseHover = MouseHoverBehavior.GetIsMouseHover(sender as DependencyObject);
				((IOptionAdjustmentChoice) ((FrameworkElement) sender).DataContext).ShowExternalDescription =
					isMouseHover;
			}
		}

		/// <summary>
		/// Disabled choices are not selected, so clicks on them have no effect.
		/// </summary>
		private static void HandleClick(object sender)
		{
			var choice = ((FrameworkElement)sender).DataContext as IOptionAdjustmentChoice;
			if (choice != null && choice.IsEnabled)
			{
				choice.IsSelected = true;
			}
		}
	}
}
