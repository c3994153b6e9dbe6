/*
 * Shows the page for failed setup requirements, bound to a new RequirementsList created each time
 * the page is constructed.
 */
using ProFit.Setup.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Setup
{
	/// <summary>
	/// Interaction logic for RequirementsFailedPage.xaml
	/// </summary>
	public partial class RequirementsFailedPage : Page
	{
		public RequirementsFailedPage()
		{
			InitializeComponent();
			DataContext = new RequirementsList();
		}
	}
}
