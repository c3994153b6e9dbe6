/*
 * Code-behind for the reset-to-factory-settings view that only loads its XAML-defined content
 * through InitializeComponent and adds no logic of its own.
 */
using ProFit.Controls.General.WPF;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.ResetToFactorySettings;

/// <summary>
/// Interaction logic for ResetToFactorySettingsView.xaml
/// </summary>
public partial class ResetToFactorySettingsView : UserControl
{
    public ResetToFactorySettingsView()
    {
        InitializeComponent();
    }
}
