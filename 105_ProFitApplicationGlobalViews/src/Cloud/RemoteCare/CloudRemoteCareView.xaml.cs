/*
 * Code-behind for a WPF user control that loads its XAML and adds a bindable ShowTitle flag, which
 * defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.RemoteCare
{
	public partial class CloudRemoteCareView : UserControl
	{
		public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register(nameof(ShowTitle), typeof(bool), typeof(CloudRemoteCareView), new FrameworkPropertyMetadata(true));
		public bool ShowTitle { get => (bool)GetValue(ShowTitleProperty); set => SetValue(ShowTitleProperty, value); }
            
        public CloudRemoteCareView()
		{
			InitializeComponent();
		}
	}
}
