/*
 * Looks up a Storyboard by resource key from the canvas's resource scope upward; a found resource
 * of another type makes the cast throw.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    public static class AnimationHelper
    {
        public static Storyboard GetStoryBoard(Canvas hostCanvas, string storyBoardName) =>
            (Storyboard)hostCanvas.TryFindResource(storyBoardName);
    }
}
