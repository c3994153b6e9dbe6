/*
 * A legend control that, when built, binds its LegendItems collection to the
 * LegendHelper.LegendItemsProperty value of the nearest GraphControl above it in the visual tree.
 * It therefore shows whatever legend groups that graph holds. Its toggle buttons undo their own
 * checked state, so each press acts as a momentary click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;

using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for MaxStableGainLegend.xaml
    /// </summary>
    public partial class MaxStableGainLegend : UserControl
    {
        public MaxStableGainLegend()
        {
            InitializeComponent();

            // Initialize the LegendItems property
            var binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath(LegendHelper.LegendItemsProperty);
            // Ancestor level 1 picks the closest GraphControl. If there is none, the binding stays
            // unresolved and LegendItems keeps its null default.
            binding.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(GraphControl), 1);
            SetBinding(MaxStableGainLegend.LegendItemsProperty, binding);
        }

        public static readonly DependencyProperty LegendItemsProperty = DependencyProperty.Register(
            "LegendItems",
            typeof(ObservableCollection<LegendItemGroup>),
            typeof(MaxStableGainLegend),
            new UIPropertyMetadata(null));

        public ObservableCollection<LegendItemGroup> LegendItems
        {
            get
            {
                return (ObservableCollection<LegendItemGroup>)GetValue(LegendItemsProperty);
            }
            set
            {
                SetValue(LegendItemsProperty, value);
            }
        }

        private void legendButton_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton clickedButton = sender as ToggleButton;
            // GetValueOrDefault treats a null (indeterminate) state as unchecked. Clearing the
            // flag inside the Checked handler means the button never stays checked.
            if (clickedButton.IsChecked.GetValueOrDefault())
            {
                clickedButton.IsChecked = false;
            }
        }
    }
}
