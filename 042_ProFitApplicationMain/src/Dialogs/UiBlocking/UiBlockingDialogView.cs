/*
 * Code-behind for the UI-blocking view, which only initializes its markup components.
 */
using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.UiBlocking
{
    public partial class UiBlockingDialogView : UserControl
    {
        public UiBlockingDialogView()
        {
            InitializeComponent();
        }
    }
}
