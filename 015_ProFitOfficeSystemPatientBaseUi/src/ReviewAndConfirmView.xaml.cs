using System.Windows.Controls;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	/// <summary>
	/// Interaction logic for ReviewAndConfirmView.xaml
	/// </summary>
	public partial class ReviewAndConfirmView : UserControl
	{
		public ReviewAndConfirmView()
		{
			InitializeComponent();
		}
	}
}
