/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ProFit.Framework.UnhandledExceptions
{
    public partial class PreviousSubmissionsTable : UserControl
    {
        public PreviousSubmissionsTable()
        {
            InitializeComponent();
        }
    }
}
