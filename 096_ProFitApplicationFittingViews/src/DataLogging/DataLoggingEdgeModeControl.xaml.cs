using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DataLogging
{
	/// <summary>
	/// Interaction logic for DataLoggingEdgeModeControl.xaml
	/// </summary>
	public partial class DataLoggingEdgeModeControl : UserControl
	{
		/// <summary>
		/// Layout only; state is shown through named elements.
		/// </summary>
		public DataLoggingEdgeModeControl()
		{
			InitializeComponent();
		}
	}
}
