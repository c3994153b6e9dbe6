using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs;

/// <summary>
/// Contains the graphics legend for the hearing instrument graph.
/// </summary>
public partial class PersistentLegend
{
    /// <summary>
    /// Dependency property for <see cref="LegendItems"/>.
    /// </summary>
    public static readonly DependencyProperty LegendItemsProperty = DependencyProperty.Register(
        name: nameof(LegendItems),
        propertyType: typeof(ObservableCollection<LegendItemWrapper>),
        ownerType: typeof(PersistentLegend),
        typeMetadata: new UIPropertyMetadata(null));

    /// <summary>
    /// Gets the collection of items that are detailed within the legend.
    /// </summary>
    public ObservableCollection<LegendItemWrapper> LegendItems
    {
        // The value is null until a collection is assigned, because the registered default is
        // null.
        get => (ObservableCollection<LegendItemWrapper>)GetValue(LegendItemsProperty);
        // Replacing the collection notifies bindings through the dependency property; changes to
        // items inside it notify through the collection itself.
        set => SetValue(LegendItemsProperty, value);
    }

    /// <summary>
    /// <see cref="UserControl"/> Constructor.
    /// </summary>
    public PersistentLegend()
    {
        InitializeComponent();
    }
}
