/*
 * Carries one UpDownBinauralAdjustmentViewModel onto an up/down control through an attached
 * property. On each change it copies the increment and decrement commands and adjustment sequences
 * of the view model's binaural, left and right adjustments into the matching properties of an
 * UpDownBinauralControl or UpDownSingleContextControl. The copy happens only inside the change
 * callback. The control therefore holds the references it got at that moment, not a live link to
 * the view model.
 */
using System.Windows;

namespace ProFit.Controls.General.WPF
{
	public static class AdjustmentBinding
	{
		/// <summary>
		/// The default is null. The callback fires only when the stored value actually changes, so
		/// setting the same view model instance again re-copies nothing.
		/// </summary>
		public static readonly DependencyProperty BinauralAdjustmentContextProperty =
			DependencyProperty.RegisterAttached("BinauralAdjustmentContext", typeof(UpDownBinauralAdjustmentViewModel), typeof(AdjustmentBinding),
			new UIPropertyMetadata(null,
			new PropertyChangedCallback(BinauralAdjustmentContextPropertyChanged)));

		[System.Windows.AttachedPropertyBrowsableForType(typeof(ProFit.Controls.General.WPF.UpDownBinauralControl))]
		public static UpDownBinauralAdjustmentViewModel GetBinauralAdjustmentContext(DependencyObject obj)
		{
			return (UpDownBinauralAdjustmentViewModel)obj.GetValue(BinauralAdjustmentContextProperty);
		}

		public static void SetBinauralAdjustmentContext(DependencyObject obj, UpDownBinauralAdjustmentViewModel value)
		{
			obj.SetValue(BinauralAdjustmentContextProperty, value);
		}

		private static void BinauralAdjustmentContextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A null or non-matching value yields null here, and the branches below then copy
			// nothing. Whatever commands and sequences were copied earlier stay on the control.
			var adjustmentContext = e.NewValue as UpDownBinauralAdjustmentViewModel;

			if (d is UpDownBinauralControl) 
			{ 
				var control = d as UpDownBinauralControl;

				if (adjustmentContext != null && d != null)
				{
					// Each side is copied only when it is present. For example, a view model with
					// only a left adjustment updates the left properties and leaves the binaural
					// and right ones untouched.
					if (adjustmentContext.BinauralAdjustment != null)
					{
						control.BinauralDecrementCommand = adjustmentContext.BinauralAdjustment.DecrementCommand;
						control.BinauralIncrementCommand = adjustmentContext.BinauralAdjustment.IncrementCommand;
						control.BinauralAdjustmentSequence = adjustmentContext.BinauralAdjustment.AdjustmentSequence;
					}
					if (adjustmentContext.LeftAdjustment != null)
					{
						control.LeftDecrementCommand = adjustmentContext.LeftAdjustment.DecrementCommand;
						control.LeftIncrementCommand = adjustmentContext.LeftAdjustment.IncrementCommand;
						control.LeftAdjustmentSequence = adjustmentContext.LeftAdjustment.AdjustmentSequence;
					}
					if (adjustmentContext.RightAdjustment != null)
					{
						control.RightDecrementCommand = adjustmentContext.RightAdjustment.DecrementCommand;
						control.RightIncrementCommand = adjustmentContext.RightAdjustment.IncrementCommand;
						control.RightAdjustmentSequence = adjustmentContext.RightAdjustment.AdjustmentSequence;
					}
				}
			}
			else if (d is UpDownSingleContextControl)
			{ 
				var control = d as UpDownSingleContextControl;
				if (adjustmentContext != null)
				{
					if (adjustmentContext.BinauralAdjustment != null)
					{
						control.BinauralDecrementCommand = adjustmentContext.BinauralAdjustment.DecrementCommand;
						control.BinauralIncrementCommand = adjustmentContext.BinauralAdjustment.IncrementCommand;
						control.BinauralAdjustmentSequence = adjustmentContext.BinauralAdjustment.AdjustmentSequence;
					}
					if (adjustmentContext.LeftAdjustment != null)
					{
						control.LeftDecrementCommand = adjustmentContext.LeftAdjustment.DecrementCommand;
						control.LeftIncrementCommand = adjustmentContext.LeftAdjustment.IncrementCommand;
						control.LeftAdjustmentSequence = adjustmentContext.LeftAdjustment.AdjustmentSequence;
					}
					if (adjustmentContext.RightAdjustment != null)
					{
						control.RightDecrementCommand = adjustmentContext.RightAdjustment.DecrementCommand;
						control.RightIncrementCommand = adjustmentContext.RightAdjustment.IncrementCommand;
						control.RightAdjustmentSequence = adjustmentContext.RightAdjustment.AdjustmentSequence;
					}
				}
			}
		}
	}
}
