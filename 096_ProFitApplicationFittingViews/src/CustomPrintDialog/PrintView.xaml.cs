using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	/// <summary>
	/// Interaction logic for PrintView.xaml
	/// </summary>
	public partial class PrintView : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined layout.
		/// </summary>
		public PrintView()
		{
			InitializeComponent();
		}

	}
}
