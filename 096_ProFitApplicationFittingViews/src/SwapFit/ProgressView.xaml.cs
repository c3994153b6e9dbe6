/*
 * Code-behind for the progress view; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.SwapFit
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
