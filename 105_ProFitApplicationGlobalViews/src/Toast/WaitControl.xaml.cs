/*
 * Code-behind for the WaitControl user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Toast
{
    public partial class WaitControl : UserControl
    {
        public WaitControl()
        {
            InitializeComponent();
        }
    }
}
