using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// Interaction logic for UserConflictView.xaml
	/// </summary>
	public partial class UserConflictView : UserControl
	{
		public UserConflictView()
		{
			InitializeComponent();
		}
	}
}
