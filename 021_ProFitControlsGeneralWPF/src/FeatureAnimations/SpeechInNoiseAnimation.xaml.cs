/*
 * Controls the canvas storyboard through Start and Stop. The first Start begins it, Stop pauses
 * it, and any later Start resumes it from the paused point. Calls that would not change the
 * running state are ignored.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    /// <summary>
    /// Interaction logic for SpeechInNoiseAnimation.xaml
    /// </summary>
    public partial class SpeechInNoiseAnimation : Viewbox, IWpfAnimation
    {
        private bool _isAnimating;
        /// <summary>
        /// This flag is set once and never cleared, so after the first Start the storyboard is only
        /// resumed, never begun again.
        /// </summary>
        private bool _hasStoryboardBeenBegun;

        public SpeechInNoiseAnimation()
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
