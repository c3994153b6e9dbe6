using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for TinnitusFittingGraphControl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class TinnitusFittingGraph : UserControl
    {
        /// <summary>
        /// Defaults to 0 when the property is never set on the control (a null default for an int
        /// property is refused when the property is registered, so no graph could be made).
        /// </summary>
        public static readonly DependencyProperty TopMarginProperty =
            DependencyProperty.Register("TopMargin", typeof(int), typeof(TinnitusFittingGraph), new PropertyMetadata(0));


        public int TopMargin
        {
            get => (int)GetValue(TopMarginProperty);
            set => SetValue(TopMarginProperty, value);
        }


        public TinnitusFittingGraph()
        {
            InitializeComponent();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = DataContext as FittingGraphViewModel;
            // On the wizard graph a click keeps the bar selection, so the wizard's choices survive
            // stray clicks.
            if (mainWindow != null && !mainWindow.IsTinnitusWizardGraph)
                mainWindow.TinnitusBars.ClearAllSelections();
        }

        private double CalculateCurrentScaleRatio()
        {
            // Scale is the graph width over 372 pixels, capped at 1: a 186 px graph gives 0.5,
            // anything 372 px or wider gives 1.
            return Math.Min(1, _graphControl.ActualWidth / 372.0);
        }
    }
}
