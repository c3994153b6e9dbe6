/*
 * Shows one of four named storyboards from the canvas resources, recoloured for a fitting side.
 * Each Set call removes the running storyboard, clones the named resource, writes the side's
 * colour into its easing colour key frames, freezes the copy and begins it. As a result, only one
 * of these storyboards drives the canvas at a time. Clear stops the current one without starting
 * another.
 */
using ProFit.Framework.Components;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ProFit.Controls.General.WPF.FeatureAnimations
{
    /// <summary>
    /// Interaction logic for SMNRDirectionalAnimation.xaml
    /// </summary>
    public partial class SMNRDirectionalAnimation : Viewbox
    {
        private Storyboard _storyboard;

        public SMNRDirectionalAnimation()
        {
            InitializeComponent();
            // An empty storyboard, so that Clear has a non-null storyboard to remove before the
            // first Set call.
            _storyboard = new();
        }

        public void Clear()
        {
            _storyboard.Remove(animationCanvas);
        }

        public void SetOmni(FittingSide side)
        {
            SetStoryboard("OmniStoryboard", GetColorForSide(side));
        }

        public void SetDirectional(FittingSide side)
        {
            SetStoryboard("DirectionalStoryboard", GetColorForSide(side));
        }

        public void SetDynamic(FittingSide side)
        {
            SetStoryboard("DynamicStoryboard", GetColorForSide(side));
        }

        public void SetAutomaticAdaptive(FittingSide side)
        {
            SetStoryboard("AutomaticAdaptiveStoryboard", GetColorForSide(side));
        }

        private Color GetColorForSide(FittingSide side)
        {
            switch (side)
            {
                case FittingSide.Right:
                    return (Color)animationCanvas.Resources["RightStoryboardColor"];
                case FittingSide.Left:
                    return (Color)animationCanvas.Resources["LeftStoryboardColor"];
                case FittingSide.Binaural:
                    return (Color)animationCanvas.Resources["BinauralStoryboardColor"];
                // Any other side value gets transparent, which makes the animation's recoloured
                // frames invisible.
                default:
                    return Colors.Transparent;
            }
        }

        private void SetStoryboard(string storyboardName, Color color)
        {
            Clear();
            _storyboard = CopyStoryboardWithColor(storyboardName, color);
            // SnapshotAndReplace hands the animated properties over from their current values. The
            // final true makes the storyboard controllable, so that Clear can remove it later.
            _storyboard.Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }

        private Storyboard CopyStoryboardWithColor(string storyboardName, Color color)
        {
            // Cloning leaves the shared resource untouched, so recolouring for one side does not
            // change what later calls copy. Only direct children that are colour key-frame
            // animations, and only their easing key frames, are recoloured. For example,
            // SetDirectional(Right) sets every such frame to RightStoryboardColor.
            Storyboard storyboard = ((Storyboard)animationCanvas.Resources[storyboardName]).Clone();
            foreach (var timeline in storyboard.Children.OfType<ColorAnimationUsingKeyFrames>().SelectMany(colorKeyframe => colorKeyframe.KeyFrames.OfType<EasingColorKeyFrame>()))
            {
                timeline.Value = color;
            }
            // Freezing happens after the colours are written, because a frozen storyboard can no
            // longer be changed.
            storyboard.Freeze();
            return storyboard;
        }
    }
}
