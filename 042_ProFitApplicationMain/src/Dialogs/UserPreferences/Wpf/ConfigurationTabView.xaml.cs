using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
	/// <summary>
	/// Interaction logic for ConfigurationTabView.xaml
	/// </summary>
	public partial class ConfigurationTabView : UserControl
	{
		/// <summary>
		/// Code-behind only; the region ComboBox is defined in the XAML.
		/// </summary>
		public ConfigurationTabView()
		{
			InitializeComponent();
		}
	}
}
