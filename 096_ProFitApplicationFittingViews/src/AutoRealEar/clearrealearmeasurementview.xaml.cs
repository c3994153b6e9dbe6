using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.AutoRealEar;

/// <summary>
/// Interaction logic for ClearRealEarMeasurementView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class ClearRealEarMeasurementView
{
    /// <summary>
    /// Default Constructor
    /// </summary>
    public ClearRealEarMeasurementView()
    {
        // Loads the XAML-defined layout for this view.
        InitializeComponent();
    }
}
