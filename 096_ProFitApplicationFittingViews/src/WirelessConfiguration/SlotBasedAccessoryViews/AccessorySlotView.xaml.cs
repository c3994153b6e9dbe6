/*
 * User control that exposes a bindable CurrentSide value of type FittingSide for its XAML content.
 */
namespace ProFit.Application.FittingViews.WirelessConfiguration.SlotBasedAccessoryViews
{
	using System.Windows;
	using System.Windows.Controls;

	using ProFit.Framework.Components;

	/// <summary>
	/// Interaction logic for AccessorySlotView.xaml
	/// </summary>
	public partial class AccessorySlotView : UserControl
	{
		/// <summary>
		/// It is registered without metadata, so its default is the FittingSide enum's default
		/// value.
		/// </summary>
		public static readonly DependencyProperty CurrentSideProperty =
			DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(AccessorySlotView));

		public AccessorySlotView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// WPF bindings call SetValue directly, so any logic added to this wrapper would be
		/// skipped.
		/// </summary>
		public FittingSide CurrentSide
		{
			get { return (FittingSide)this.GetValue(AccessorySlotView.CurrentSideProperty); }
			set { this.SetValue(AccessorySlotView.CurrentSideProperty, value); }
		}
	}
}
