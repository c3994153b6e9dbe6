using System.Windows.Controls.Primitives;
using System.Windows;

using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Represents the adjustment custom thumb.
    /// </summary>
    public class AdjustmentThumb : Thumb
    {
        /// <summary>
        /// Identifies the <see cref="Side"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SideProperty = DependencyProperty.Register(
            "Side",
            typeof(Side),
            typeof(AdjustmentThumb),
            new FrameworkPropertyMetadata(Side.Both));

        /// <summary>
        /// Gets or sets the currently selected side.
        /// </summary>
        public Side Side
        {
            // Defaults to Both, matching the slider's own Side default.
            get => (Side)GetValue(SideProperty);
            set => SetValue(SideProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(AdjustmentThumb),
            new FrameworkPropertyMetadata("Test"));

        /// <summary>
        /// Gets or sets the text displayed in the thumb.
        /// </summary>
        public string Text
        {
            // Defaults to the literal "Test", so a thumb without bound text shows that word.
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Slider Thumb location with respect to Side.
        /// Modifies animations. Available options: Side, SideSkew. Default: SideSkew.
        /// </summary>
        public static readonly DependencyProperty FillPositionProperty = DependencyProperty.Register(
            "FillPosition", 
            typeof(string),
            typeof(AdjustmentThumb),
            new FrameworkPropertyMetadata("SideSkew", FrameworkPropertyMetadataOptions.AffectsRender)
        );
        /// <summary>
        /// Registered with AffectsRender so changing it redraws the thumb; like the slider, it
        /// accepts any string, default SideSkew.
        /// </summary>
        public string FillPosition
        {
            get => (string)GetValue(FillPositionProperty);
            set => SetValue(FillPositionProperty, value);
        }
    }
}
