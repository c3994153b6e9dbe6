/*
 * Code-behind for the fitting summary view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public partial class FittingSummaryView : UserControl
	{
		public FittingSummaryView()
		{
			InitializeComponent();
		}
	}
}
