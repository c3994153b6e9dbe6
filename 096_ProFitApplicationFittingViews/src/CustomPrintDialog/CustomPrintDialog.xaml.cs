using System.Windows.Controls;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	/// <summary>
	/// Interaction logic for CustomPrintDialog.xaml
	/// </summary>
	public partial class CustomPrintDialog : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined layout.
		/// </summary>
		public CustomPrintDialog()
		{
			InitializeComponent();
		}
	}
}
