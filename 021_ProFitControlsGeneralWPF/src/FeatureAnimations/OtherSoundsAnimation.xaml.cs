/*
 * Starts and pauses the storyboard stored on the canvas, behind the Start and Stop calls. The
 * first Start begins the storyboard, and later calls resume it after Stop paused it, so it carries
 * on from where it halted rather than restarting.
 */
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    /// <summary>
    /// Interaction logic for OtherSoundsAnimation.xaml
    /// </summary>
    public partial class OtherSoundsAnimation : Viewbox, IWpfAnimation
    {
        private bool _isAnimating;
        private bool _hasStoryboardBeenBegun;

        public OtherSoundsAnimation()
        {
            InitializeComponent();
        }

        public void Start()
        {
            if (!_isAnimating)
            {
                // Begin is called only once. Its second argument makes the storyboard
                // controllable, which the later Pause and Resume calls need in order to act on it.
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
