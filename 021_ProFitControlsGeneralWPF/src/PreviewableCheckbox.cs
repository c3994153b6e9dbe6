using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF
{
	/// <summary>
	/// A check box that carries whether its setting is being previewed (shown while the pointer is over it).
	/// IsPreviewed is registered as attached, so it can be bound on any check box.
	/// </summary>
	public class PreviewableCheckbox : CheckBox
	{
		public static readonly DependencyProperty IsPreviewedProperty = DependencyProperty.RegisterAttached("IsPreviewed", typeof(bool), typeof(PreviewableCheckbox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public bool IsPreviewed
		{
			get { return (bool)GetValue(IsPreviewedProperty); }
			set { SetValue(IsPreviewedProperty, value); }
		}
	}
}
