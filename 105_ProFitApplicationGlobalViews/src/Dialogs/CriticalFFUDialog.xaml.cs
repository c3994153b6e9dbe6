/*
 * Code-behind for the CriticalFFUDialog view; it only builds the XAML-defined content and adds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for CriticalFFUDialog.xaml
    /// </summary>
    public partial class CriticalFFUDialog : UserControl
    {
        public CriticalFFUDialog()
        {
            InitializeComponent();
        }
    }
}
