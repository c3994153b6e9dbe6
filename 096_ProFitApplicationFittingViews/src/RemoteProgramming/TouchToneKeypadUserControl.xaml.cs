/*
 * Code-behind for the touch-tone keypad view; it only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.RemoteProgramming
{
    public partial class TouchToneKeypadUserControl : UserControl
    {
        public TouchToneKeypadUserControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
