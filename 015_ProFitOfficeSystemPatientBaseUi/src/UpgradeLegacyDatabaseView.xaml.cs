/*
 * Code-behind for the legacy-database upgrade view; it only loads its XAML layout.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using ProFit.OfficeSystem.PatientBase.Data;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public partial class UpgradeLegacyDatabaseView : UserControl
	{
		public UpgradeLegacyDatabaseView()
		{
			InitializeComponent();
		}
	}
}
