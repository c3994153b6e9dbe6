/*
 * Code-behind that only loads the automatic fitting view's XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AutoFit
{
    public partial class AutoFitView : UserControl
    {
        public AutoFitView()
        {
            InitializeComponent();
        }
    }
}
