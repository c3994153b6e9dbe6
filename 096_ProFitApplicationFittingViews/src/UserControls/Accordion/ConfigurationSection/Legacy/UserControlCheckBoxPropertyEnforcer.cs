/*
 * Attached properties let a container force left or right check boxes off. Both default to true
 * and inherit down the element tree, so setting one to false on a container reaches every
 * descendant. When the value becomes false on a CheckBox whose DataContext is a binaural boolean
 * composite, the matching side's adjustment is deselected; a return to true changes nothing.
 */
using ProFit.Controls.General.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection.Legacy
{
	public static class UserControlCheckBoxPropertyEnforcer
	{
		public static readonly DependencyProperty LeftCheckedStateProperty =
			DependencyProperty.RegisterAttached("LeftCheckedState",
				typeof(bool),
				typeof(UserControlCheckBoxPropertyEnforcer),
				new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, leftPropertyChangedCallback));

		public static bool GetLeftCheckedState(DependencyObject obj)
		{
			return (bool)obj.GetValue(LeftCheckedStateProperty);
		}

		public static void SetLeftCheckedState(DependencyObject obj, bool value)
		{
			obj.SetValue(LeftCheckedStateProperty, value);
		}

		private static void leftPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The value is re-read through the getter rather than taken from e.NewValue. Only a
			// false value on a CheckBox goes further, and other elements that inherit the property
			// are ignored.
			var isChecked = GetLeftCheckedState(d);

			if (!isChecked && d is CheckBox box)
			{
				if (box.DataContext is BinauralBooleanAdjustmentCompositeViewModel vm)
				{
					if (vm.LeftAdjustment != null)
					{
						// Deferred on the check box's dispatcher, off the callback, so the view-model change is
						// not made during the property change notification.
						box.Dispatcher.BeginInvoke(new Action(() => vm.LeftAdjustment.IsSelected = isChecked));
					}
				}
			}
		}

		public static readonly DependencyProperty RightCheckedStateProperty =
			DependencyProperty.RegisterAttached("RightCheckedState",
				typeof(bool),
				typeof(UserControlCheckBoxPropertyEnforcer),
				new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, rightPropertyChangedCallback));

		public static bool GetRightCheckedState(DependencyObject obj)
		{
			return (bool)obj.GetValue(RightCheckedStateProperty);
		}

		public static void SetRightCheckedState(DependencyObject obj, bool value)
		{
			obj.SetValue(RightCheckedStateProperty, value);
		}

		/// <summary>
		/// Mirrors the left callback for the right adjustment. A composite whose RightAdjustment is
		/// null is skipped.
		/// </summary>
		private static void rightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var isChecked = GetRightCheckedState(d);
			
			if (!isChecked && d is CheckBox box)
			{
				if (box.DataContext is BinauralBooleanAdjustmentCompositeViewModel vm)
				{
					if (vm.RightAdjustment != null)
					{
						box.Dispatcher.BeginInvoke(new Action(() => vm.RightAdjustment.IsSelected = isChecked));
					}
				}
			}
		}
	}
}
