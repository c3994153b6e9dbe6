#region Using Directives

using System.Windows.Controls;

#endregion

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{

    /// <summary>
    /// Interaction logic for AutoRealEarTabView.xaml
    /// </summary>
    public partial class AutoRealEarTabView
        : UserControl
    {

        /// <summary>
        /// Initializes a new instance of the AutoRealEarTabView class.
        /// </summary>
        public AutoRealEarTabView()
        {
            // InitializeComponent loads the XAML for this view, which is just an empty Grid.
            InitializeComponent();
        }
    }

}
