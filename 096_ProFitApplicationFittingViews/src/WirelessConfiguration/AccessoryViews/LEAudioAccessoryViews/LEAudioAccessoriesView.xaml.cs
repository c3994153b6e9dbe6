/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for LEAudioAccessoriesView.xaml
	/// </summary>
	public partial class LEAudioAccessoriesView : UserControl
	{
		public LEAudioAccessoriesView()
		{
			this.InitializeComponent();
		}
	}
}
