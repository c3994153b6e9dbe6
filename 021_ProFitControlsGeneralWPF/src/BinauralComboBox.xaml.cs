using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// Interaction logic for BinauralComboBox.xaml
	/// </summary>
	public partial class BinauralComboBox : BinauralComboBoxBase
	{
		public BinauralComboBox()
		{
			// The selection handler for every combo box is wired in the XAML and lives in
			// BinauralComboBoxBase.
			InitializeComponent();
		}
	}
}
