/*
 * Uses the same start and stop scheme as the mechanical animation for this control's canvas
 * storyboard. Start begins the storyboard once and resumes it afterwards, and Stop pauses it so it
 * holds its current frame.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.FeatureAnimations {
    /// <summary>
    /// Interaction logic for NoiseAnimation.xaml
    /// </summary>
    public partial class NoiseAnimation : Viewbox, IWpfAnimation {
        private bool _isAnimating;
        private bool _hasStoryboardBeenBegun;

        // Constructor
        public NoiseAnimation() {
            InitializeComponent();
        }

        // Public Methods

        #region IWpAnimation Members
        public void Start() {
            // A second Start while running is ignored, so Begin is never repeated and the
            // storyboard does not restart from its beginning.
            if (!_isAnimating) {
                if (!_hasStoryboardBeenBegun) {
                    // Set before Begin so every later Start takes the Resume branch, which needs
                    // the controllable storyboard this call begins.
                    _hasStoryboardBeenBegun = true;
                    AnimationHelper.GetStoryBoard(this.animationCanvas, "animationCanvasAnimationStoryboard").Begin(this.animationCanvas, true);
                }
                else {
                    AnimationHelper.GetStoryBoard(this.animationCanvas, "animationCanvasAnimationStoryboard").Resume(this.animationCanvas);
                }
                _isAnimating = true;
            }

        }

        public void Stop() {
            if (_isAnimating) {

                // Pause keeps the clock and the current animated values, and the next Start
                // resumes from this point.
                AnimationHelper.GetStoryBoard(this.animationCanvas, "animationCanvasAnimationStoryboard").Pause(this.animationCanvas);
                _isAnimating = false;
            }
        }
        #endregion IWpfAnimation Members
    }
}
