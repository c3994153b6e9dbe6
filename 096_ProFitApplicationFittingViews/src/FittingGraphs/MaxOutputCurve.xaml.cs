/*
 * Graph panel for the maximum output curve. After InitializeComponent creates the named
 * _maxoutputCurveControl, the constructor uses LegendHelper to give its MinMaxPath translated
 * legend text, a legend sort order of 190, and a collapsed report legend.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;
    using common = ProFit.Framework.Components;
    using System.Windows;
    using ProFitStringEnums;

    /// <summary>
    /// Interaction logic for MaxOutputCurve.xaml.cs
    /// </summary>
    public partial class MaxOutputCurve : GraphItemsPanel
    {
        public MaxOutputCurve()
        {
            InitializeComponent();
            LegendHelper.SetLegendText(_maxoutputCurveControl.MinMaxPath,
                    common.UITranslator.GetString(ProFitStringKeys.GraphMessage_MaxOutput));
            LegendHelper.SetLegendSortOrder(
                _maxoutputCurveControl.MinMaxPath, 190);
            LegendHelper.SetReportLegendVisibility(
                _maxoutputCurveControl.MinMaxPath, Visibility.Collapsed);
        }
    }
}
