/*
 * Code-behind for a user control whose XAML is loaded when it is constructed; it adds one Color
 * dependency property, GradientColor, which defaults to lime green.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    public partial class DemoModeProgressAnimation : UserControl
    {
        public DemoModeProgressAnimation()
        {
            this.InitializeComponent();
        }
        
        // Using a DependencyProperty as the backing store for GradientColor.  
        // This enables animation, styling, binding, etc.
        public static readonly DependencyProperty GradientColorProperty =
            DependencyProperty.Register(
                nameof(GradientColor),
                typeof(Color),
                typeof(DemoModeProgressAnimation),
                new FrameworkPropertyMetadata(Colors.LimeGreen));

        public Color GradientColor
        {
            // Returns the effective value, so a style, binding or animation can supply the color
            // instead of a local set.
            get { return (Color)GetValue(GradientColorProperty); }
            set { SetValue(GradientColorProperty, value); }
        }
    }
}
