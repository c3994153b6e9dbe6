/*
 * Plays one canvas storyboard that callers can start and stop any number of times. The first Start
 * begins it, and later Starts resume it from where Stop paused it. The two flags make repeated
 * Start or Stop calls do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.FeatureAnimations {
    /// <summary>
    /// Interaction logic for MechanicalAnimation.xaml
    /// </summary>
    public partial class MechanicalAnimation : Viewbox, IWpfAnimation {
        private bool _isAnimating;
        private bool _hasStoryboardBeenBegun;

        // Constuctor
        public MechanicalAnimation() {
            InitializeComponent();
        }

        // Public Methods
        public void Start() {
            if (!_isAnimating) {
                // Resume has an effect only on a storyboard already begun as controllable on this
                // canvas, so the first call must Begin with isControllable true.
                if (!_hasStoryboardBeenBegun) {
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
                // Pause keeps the current frame, so the next Start continues from here.
                AnimationHelper.GetStoryBoard(this.animationCanvas, "animationCanvasAnimationStoryboard").Pause(this.animationCanvas);
                _isAnimating = false;
            }
        }
    }
}
