/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.InvitePatient
{
	public partial class CloudInvitePatientView : UserControl
	{
		public CloudInvitePatientView()
		{
			InitializeComponent();
		}
	}
}
