/*
 * Code-behind for the SCIF mode view that does nothing beyond loading its XAML-defined content.
 */
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Utils;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.ScifMode;

/// <summary>
/// Interaction logic for ScifModeView.xaml
/// </summary>
public partial class ScifModeView : UserControl
{
    public ScifModeView()
    {
        InitializeComponent();
    }
}
