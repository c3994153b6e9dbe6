/*
 * Code-behind for the Verify Comfort view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.VerifyComfort
{
	public partial class VerifyComfortView : UserControl
	{
		public VerifyComfortView()
		{
			InitializeComponent();
		}
	}
}
