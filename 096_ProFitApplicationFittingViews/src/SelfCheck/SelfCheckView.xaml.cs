/*
 * Code-behind for the self-check user control; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace ProFit.Application.FittingViews.SelfCheck;


public partial class SelfCheckView : UserControl
{
    public SelfCheckView()
    {
        InitializeComponent();
    }
}
