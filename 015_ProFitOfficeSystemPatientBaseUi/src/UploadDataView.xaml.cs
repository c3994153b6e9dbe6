using System.Windows.Controls;
using ProFit.OfficeSystem.PatientBase.Ui;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// Interaction logic for UploadDataView.xaml
	/// </summary>
	public partial class UploadDataView : UserControl
	{
		public UploadDataView()
		{
			InitializeComponent();
		}
	}
}
