/*
 * A legend user control that gets its item groups by binding to the LegendHelper.LegendItems
 * property on the nearest enclosing GraphControl. It also reports pointer hover over its legend
 * button to the graph's view model through CurrentSettings.IsHovering. SettingsAreViewable
 * defaults to true. LegendItems defaults to null until the binding finds a GraphControl ancestor.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for Legend.xaml
    /// </summary>
    public partial class Legend : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty SettingsAreViewableProperty =
            DependencyProperty.Register("SettingsAreViewable", typeof(bool), typeof(Legend), new UIPropertyMetadata(true));

        /// <summary>
        /// Declared with a null default, so the collection is null whenever the control has no
        /// GraphControl ancestor for the binding to resolve against.
        /// </summary>
        public static readonly DependencyProperty LegendItemsProperty =
            DependencyProperty.Register("LegendItems", typeof(ObservableCollection<LegendItemGroup>), typeof(Legend), new UIPropertyMetadata(null));
        #endregion
        #region Public Properties
        public bool SettingsAreViewable
        {
            get
            {
                return (bool)GetValue(SettingsAreViewableProperty);
            }

            set
            {
                SetValue(SettingsAreViewableProperty, value);
            }
        }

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
        #endregion

        #region Constructor
        public Legend()
        {
            InitializeComponent();

            // The binding is created in code after InitializeComponent. Its source is the first
            // GraphControl found walking up the tree (AncestorLevel 1), so an outer GraphControl
            // further up is never used.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            // Building the PropertyPath from the DependencyProperty object makes the path address
            // the LegendHelper-registered property on the ancestor.
            binding.Path = new PropertyPath(LegendHelper.LegendItemsProperty);
            binding.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(GraphControl), 1);

            this.SetBinding(LegendItemsProperty, binding);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The enter handler sets IsHovering to true and the leave handler below sets it back to
        /// false, so the flag follows the pointer over the legend button. Both handlers cast the
        /// DataContext to FittingGraphViewModel with as.
        /// </summary>
        private void legendButton_MouseEnter(object sender, MouseEventArgs e)
        {
            (base.DataContext as FittingGraphViewModel).CurrentSettings.IsHovering = true;
        }

        private void legendButton_MouseLeave(object sender, MouseEventArgs e)
        {
            (base.DataContext as FittingGraphViewModel).CurrentSettings.IsHovering = false;
        }
        #endregion
    }
}
