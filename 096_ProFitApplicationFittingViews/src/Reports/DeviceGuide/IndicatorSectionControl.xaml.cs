/*
 * Defines the indicator section WPF user control; the constructor only loads its markup.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for IndicatorSectionControl.xaml
	/// </summary>
	public partial class IndicatorSectionControl : UserControl
	{
		public IndicatorSectionControl()
		{
			this.InitializeComponent();
		}
	}
}
