/*
 * Defines the indicator sounds WPF user control; the constructor only loads its markup.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for IndicatorSoundsControl.xaml
	/// </summary>
	public partial class IndicatorSoundsControl : UserControl
	{
		public IndicatorSoundsControl()
		{
			this.InitializeComponent();
		}
	}
}
