/*
 * Code-behind for one LE Audio accessory item. It exposes a CurrentSide dependency property that
 * XAML can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews
{
	public partial class LEAudioAccessoryItemView : UserControl
	{
		/// <summary>
		/// Registered without metadata, so it has the enum's default value and no change callback.
		/// </summary>
		public static readonly DependencyProperty CurrentSideProperty = DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(LEAudioAccessoryItemView));

		public FittingSide CurrentSide
		{
			get
			{
				return (FittingSide)GetValue(CurrentSideProperty);
			}
			set
			{
				SetValue(CurrentSideProperty, value);
			}
		}

		public LEAudioAccessoryItemView()
		{
			InitializeComponent();
		}
	}
}
