/*
 * Marks the device guide tab dirty on every text change in its tip text boxes by forwarding the
 * event to the view model in DataContext.
 */
using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for DeviceGuideTabView.xaml
    /// </summary>
    public partial class DeviceGuideTabView : UserControl
    {
        public DeviceGuideTabView()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (DeviceGuideTabViewModel) DataContext;
            viewModel.OnTipTextChanged();
        }
    }
}
