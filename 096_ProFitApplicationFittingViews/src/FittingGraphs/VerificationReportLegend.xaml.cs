/*
 * A legend user control whose entries sit in a LegendItems dependency property, so they can be set
 * by a binding, a style or code.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for VerificationReportLegend.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class VerificationReportLegend : UserControl
    {
        /// <summary>
        /// Registered with a null default, so the legend holds no items until a collection is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty LegendItemsProperty =
            DependencyProperty.Register("LegendItems", typeof(ObservableCollection<LegendItemWrapper>), typeof(VerificationReportLegend), new UIPropertyMetadata(null));

        public VerificationReportLegend()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This CLR wrapper only forwards to LegendItemsProperty. WPF bindings set the dependency
        /// property directly, so logic added here would not run for them.
        /// </summary>
        public ObservableCollection<LegendItemWrapper> LegendItems
        {
            get { return (ObservableCollection<LegendItemWrapper>)GetValue(LegendItemsProperty); }
            set { SetValue(LegendItemsProperty, value); }
        }
    }
}
