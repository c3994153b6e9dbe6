/*
 * A legend control for a graph that takes its legend item groups from the nearest enclosing
 * GraphControl through a binding set in its constructor. Its toggle buttons uncheck themselves as
 * soon as they are checked, so a click never leaves them checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using Graphing;

    /// <summary>
    /// Interaction logic for AutoRealEarGraphLegend.xaml.
    /// </summary>
    public partial class AutoRealEarGraphLegend
    {
        /// <summary>
        /// Defaults to null and stays null until the ancestor binding resolves.
        /// </summary>
        public static readonly DependencyProperty LegendItemsProperty =
            DependencyProperty.Register(
                "LegendItems",
                typeof(ObservableCollection<LegendItemGroup>),
                typeof(AutoRealEarGraphLegend),
                new UIPropertyMetadata(null)
                );

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoRealEarGraphLegend"/> class.
        /// </summary>
        public AutoRealEarGraphLegend()
        {

            InitializeComponent();
            // The binding must follow InitializeComponent and uses the first GraphControl
            // ancestor, with a path built from the attached LegendHelper property. Without such an
            // ancestor the binding does not resolve and LegendItems keeps its null default.
            this.SetBinding(LegendItemsProperty, new Binding()
            {
                Path = new PropertyPath(LegendHelper.LegendItemsProperty),
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(GraphControl), 1)
            });
        }

        /// <summary>
        /// Plain wrapper over the dependency property. WPF bindings read and write the property
        /// directly, so no logic belongs here.
        /// </summary>
        public ObservableCollection<LegendItemGroup> LegendItems
        {
            get
            {
                return (ObservableCollection<LegendItemGroup>)this.GetValue(LegendItemsProperty);
            }
            set
            {
                this.SetValue(LegendItemsProperty, value);
            }
        }

        /// <summary>
        /// Resets the button straight away, so it acts like a momentary press. Setting it to false
        /// raises Unchecked, not Checked, so the handler does not run again.
        /// </summary>
        private void legendButton_OnChecked(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            if (tb.IsChecked.GetValueOrDefault())
            {
                tb.IsChecked = false;
            }
        }
    }
}
