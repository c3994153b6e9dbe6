/*
 * Code-behind for a WPF user control that loads its XAML and exposes CurrentSide, a FittingSide
 * value, as a dependency property. This lets the owning view set the side by binding or styling.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for CompositeIndividualIndicatorView.xaml
    /// </summary>
    public partial class CompositeIndividualIndicatorView : UserControl
    {
        public static readonly DependencyProperty CurrentSideProperty =
            DependencyProperty.Register("CurrentSide", typeof(FittingSide), typeof(CompositeIndividualIndicatorView));

        public CompositeIndividualIndicatorView()
        {
            InitializeComponent();
        }

        public FittingSide CurrentSide
        {
            get => (FittingSide)GetValue(CurrentSideProperty);
            set => SetValue(CurrentSideProperty, value);
        }
    }
}
