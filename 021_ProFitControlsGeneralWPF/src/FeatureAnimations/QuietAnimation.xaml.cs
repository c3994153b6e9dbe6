/*
 * Starts and pauses the storyboard held on the canvas under a fixed key. Two flags track its
 * state. One records whether it has ever begun, so later starts resume it instead of beginning it
 * again. The other records whether it is running, so repeated Start or Stop calls do nothing.
 */
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    /// <summary>
    /// Interaction logic for QuietAnimation.xaml
    /// </summary>
    public partial class QuietAnimation : Viewbox, IWpfAnimation
    {
        private bool _isAnimating;
        private bool _hasStoryboardBeenBegun;

        public QuietAnimation()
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
                // Pausing keeps the storyboard's current position, so the next Start resumes from
                // this point rather than from the beginning.
                AnimationHelper.GetStoryBoard(animationCanvas, "animationCanvasAnimationStoryboard").Pause(animationCanvas);
                _isAnimating = false;
            }
        }
    }
}
