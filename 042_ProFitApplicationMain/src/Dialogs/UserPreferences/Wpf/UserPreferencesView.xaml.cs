using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for UserPreferencesView.xaml: the tabs of the preferences dialog and its
    /// buttons; all behaviour is in the bound <see cref="UserPreferencesViewModel"/>.
    /// </summary>
    public partial class UserPreferencesView : UserControl
    {
        public UserPreferencesView()
        {
            InitializeComponent();
        }
    }
}
