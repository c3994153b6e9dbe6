/*
 * Code-behind for a ContentControl whose look comes from its XAML; the constructor only loads it.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CrosIndicator.xaml.cs
    /// </summary>
    public partial class CrosIndicator : ContentControl
    {
        public CrosIndicator()
        {
            InitializeComponent();
        }
    }
}
