/*
 * Code-behind whose only work is loading the control's markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for SessionInfoControl.xaml
    /// </summary>
    public partial class SessionInfoControl : UserControl
    {
        public SessionInfoControl()
        {
            InitializeComponent();
        }
    }
}
