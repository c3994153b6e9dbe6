/*
 * Lets callers start and pause the storyboard named on the canvas. A begun flag picks Begin for
 * the first Start and Resume afterwards. A running flag keeps Start and Stop from acting twice in
 * a row.
 */
using System.Windows.Controls;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    /// <summary>
    /// Interaction logic for WindAnimation.xaml
    /// </summary>
    public partial class WindAnimation : Viewbox, IWpfAnimation
    {
        private bool _isAnimating;
        private bool _hasStoryboardBeenBegun;

        public WindAnimation()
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
            // Without this guard, calling Stop before the first Start would pause a storyboard
            // that was never begun.
            if (_isAnimating)
            {
                AnimationHelper.GetStoryBoard(animationCanvas, "animationCanvasAnimationStoryboard").Pause(animationCanvas);
                _isAnimating = false;
            }
        }
    }
}
