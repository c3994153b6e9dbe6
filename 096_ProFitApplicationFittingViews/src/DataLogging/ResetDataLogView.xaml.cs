/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DataLogging
{
    public partial class ResetDataLogView : UserControl
    {
        public ResetDataLogView()
        {
            InitializeComponent();
        }
    }
}
