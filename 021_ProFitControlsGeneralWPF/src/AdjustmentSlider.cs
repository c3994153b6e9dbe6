using System.Windows.Controls;
using System.Windows;

using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Represents a generic adjustment range slider.
    /// </summary>
    public class AdjustmentSlider : Slider
    {
        /// <summary>
        /// Identifies the <see cref="TrackVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrackVisibilityProperty = DependencyProperty.Register(
            "TrackVisibility",
            typeof(Visibility),
            typeof(AdjustmentSlider),
            new FrameworkPropertyMetadata(Visibility.Hidden));
        
        /// <summary>
        /// Gets or sets the visibility of the track that composite the slider control.
        /// </summary> 
        public Visibility TrackVisibility
        {
            // Defaults to Hidden, so the track shows only when a style or caller sets it.
            get => (Visibility)GetValue(TrackVisibilityProperty);
            set => SetValue(TrackVisibilityProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ThumbText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbTextProperty = DependencyProperty.Register(
            "ThumbText",
            typeof(string),
            typeof(AdjustmentSlider),
            new FrameworkPropertyMetadata(
                string.Empty,
                OnThumbTextChanged));

        /// <summary>
        /// Gets or sets the text for the slider thumb.
        /// </summary>
        public string ThumbText
        {
            get => (string)GetValue(ThumbTextProperty);
            set => SetValue(ThumbTextProperty, value);
        }

        /// <summary>
        /// Called when <see cref="ThumbText"/> is changed.
        /// </summary>
        /// <param name="d">The <see cref="AdjustmentSlider"/> the thumb text is being changed for.</param>
        /// <param name="e"></param>
        private static void OnThumbTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdjustmentSlider)d).OnThumbTextChanged(e);
        }

        /// <summary>
        /// Called when the <see cref="ThumbText"/> property has been changed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnThumbTextChanged(DependencyPropertyChangedEventArgs e)
        {
            // does nothing for now.
        }

        /// <summary>
        /// Defaults to Both so the slider applies to both sides unless a single side is given.
        /// </summary>
        public static readonly DependencyProperty SideProperty = DependencyProperty.Register(
            "Side",
            typeof(Side),
            typeof(AdjustmentSlider),
            new FrameworkPropertyMetadata(Side.Both));

        /// <summary>
        /// Which side this slider adjusts; styles and animations can switch on this value.
        /// </summary>
        public Side Side
        {
            get => (Side)GetValue(SideProperty);
            set => SetValue(SideProperty, value);
        }

        /// <summary>
        /// Slider Thumb location with respect to Side.
        /// Modifies animations. Available options: Side, SideSkew. Default: SideSkew.
        /// </summary>
        public static readonly DependencyProperty ThumbFillPositionProperty = DependencyProperty.Register(
            "ThumbFillPosition",
            typeof(string),
            typeof(AdjustmentSlider),
            new FrameworkPropertyMetadata("SideSkew")
        );
        /// <summary>
        /// Plain string, not an enum, so a value other than Side or SideSkew is accepted and must
        /// be handled by the template.
        /// </summary>
        public string ThumbFillPosition
        {
            get => (string)GetValue(ThumbFillPositionProperty);
            set => SetValue(ThumbFillPositionProperty, value);
        }
    }
}
