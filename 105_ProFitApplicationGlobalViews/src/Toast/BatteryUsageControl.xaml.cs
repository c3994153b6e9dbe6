/*
 * Code-behind for a user control that exposes two bindable values, the remaining battery amount
 * and the battery state, as dependency properties read and written through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Toast
{
	public partial class BatteryUsageControl : UserControl
	{
		public BatteryUsageControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Registered as an attached property with a default of 100, which a new control reports
		/// until something sets it.
		/// </summary>
		public static readonly DependencyProperty BatteryRemainingProperty =
			DependencyProperty.RegisterAttached("BatteryRemaining", typeof(int), typeof(BatteryUsageControl), new UIPropertyMetadata(100));

		public int BatteryRemaining
		{
			get
			{
				return (int)GetValue(BatteryRemainingProperty);
			}
			set
			{
				SetValue(BatteryRemainingProperty, value);
			}
		}

		/// <summary>
		/// Defaults to BatteryState.NA until a value is set or bound.
		/// </summary>
		public static readonly DependencyProperty BatteryStateProperty =
			DependencyProperty.RegisterAttached("BatteryState", typeof(BatteryState), typeof(BatteryUsageControl), new UIPropertyMetadata(ProFit.Application.GlobalViews.Toast.BatteryState.NA));

		public BatteryState BatteryState
		{
			get
			{
				return (BatteryState)GetValue(BatteryStateProperty);
			}
			set
			{
				SetValue(BatteryStateProperty, value);
			}
		}
	}
}
