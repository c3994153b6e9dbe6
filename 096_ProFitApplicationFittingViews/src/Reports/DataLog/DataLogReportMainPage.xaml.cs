/*
 * Code-behind for the data log report main page, a WPF user control whose constructor only loads
 * its XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.Reports.DataLog;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingViews.Reports.DataLog
{
	/// <summary>
	/// Interaction logic for DataLogReportMainPage.xaml
	/// </summary>
	public partial class DataLogReportMainPage : UserControl
	{
		public DataLogReportMainPage()
		{
			this.InitializeComponent();
		}
	}
}
