/*
 * Wraps the canvas storyboard in Start and Stop. Start begins it the first time and resumes it
 * afterwards, and Stop pauses it. The _isAnimating flag makes each call do nothing when the
 * animation is already in that state.
 */
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    /// <summary>
    /// Interaction logic for SpeechAnimation.xaml
    /// </summary>
    public partial class SpeechAnimation : Viewbox, IWpfAnimation
    {
        private bool _isAnimating;
        private bool _hasStoryboardBeenBegun;

        public SpeechAnimation()
        {
            InitializeComponent();
        }

        public void Start()
        {
            if (!_isAnimating)
            {
                if (!_hasStoryboardBeenBegun)
                {
                    _hasStoryboardBeenBegun = true;
                    // Beginning it as controllable is what lets the Pause in Stop and the Resume
                    // in later Starts take effect.
                    AnimationHelper.GetStoryBoard(animationCanvas, "animationCanvasAnimationStoryboard").Begin(animationCanvas, true);
                }
                else
                {
                    AnimationHelper.GetStoryBoard(animationCanvas, "animationCanvasAnimationStoryboard").Resume(animationCanvas);
                }
                _isAnimating = true;
            }
        }

        public void Stop()
        {
            if (_isAnimating)
            {
                AnimationHelper.GetStoryBoard(animationCanvas, "animationCanvasAnimationStoryboard").Pause(animationCanvas);
                _isAnimating = false;
            }
        }
    }
}
