/*
 * Code-behind for the DSLv5 About view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.AboutDialogs
{
    public partial class AboutDSLv5View : UserControl
    {
        public AboutDSLv5View()
        {
            InitializeComponent();
        }
    }
}
