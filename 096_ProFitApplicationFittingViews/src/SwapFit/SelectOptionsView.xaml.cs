/*
 * Code-behind for the select-options wizard step view; its constructor only loads the XAML layout.
 */
namespace ProFit.Application.FittingViews.SwapFit
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SelectOptionsView.xaml
    /// </summary>
    public partial class SelectOptionsView : UserControl
    {
        public SelectOptionsView()
        {
            InitializeComponent();
        }
    }
}
