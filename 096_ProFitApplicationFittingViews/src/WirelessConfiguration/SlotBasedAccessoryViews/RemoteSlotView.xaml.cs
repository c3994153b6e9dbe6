namespace ProFit.Application.FittingViews.WirelessConfiguration.SlotBasedAccessoryViews
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for RemoteSlotView.xaml
	/// </summary>
	public partial class RemoteSlotView : UserControl
	{
		/// <summary>
		/// The view shows the slot's paired remote and its pair button; it has no code-behind logic.
		/// </summary>
		public RemoteSlotView()
		{
			this.InitializeComponent();
		}
	}
}
