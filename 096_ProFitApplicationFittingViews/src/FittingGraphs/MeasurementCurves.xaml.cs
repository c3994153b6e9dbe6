/*
 * Code-behind for a XAML control; its constructor only loads the markup.
 */
using System.Windows;

namespace ProFit.Application.FittingViews.FittingGraphs;

public partial class MeasurementCurves
{
    public MeasurementCurves()
    {
        InitializeComponent();
    }
}
