/*
 * Builds WPF animations for the table: stepped opacity fades for labels, stepped star-width
 * changes for columns, stepped row hide and show, and smooth fades for up-down controls. Each
 * stepped animation pairs the value at an index in one static array with the time at the same
 * index in another, using discrete key frames so the value jumps at each time instead of
 * interpolating. Each paired pair of arrays must keep equal length; a values array longer than its
 * times array makes the index throw, while extra times are ignored.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace ProFit.Application.FittingViews.TableView {
    public static class TableControlAnimations {
        #region Y-Axis Label Animations

        // NOTE: These really should only be used on the y-axis labels and progress bar displays
        public static readonly double[] _opacityIntervalsInSeconds = new double[] { 0.0, 0.02, 0.04, 0.06, 0.08, 0.1, 0.12 };
        /// <summary>
        /// Both opacity arrays are public and writable, and every call reads them as they stand.
        /// </summary>
        public static readonly double[] _opacities = new double[] { 0.0, 0.1, 0.35, 0.55, 0.75, 0.9, 1.0 };

        /// <summary>
        /// Fade-in uses the opacities in order; fade-out reads them back to front at the same
        /// times, so opacity goes 1.0, 0.9, 0.75 and so on down to 0.0 at 0.12 s.
        /// </summary>
        public static DoubleAnimationUsingKeyFrames GetOpacityAnimation(bool fadein) {
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames_opacity = new DoubleAnimationUsingKeyFrames();

            int idx = 0;
            foreach (double opacity in _opacities) {
                doubleAnimationUsingKeyFrames_opacity.KeyFrames.Add(new DiscreteDoubleKeyFrame() {
                    Value = _opacities[fadein ? idx : _opacities.GetLength(0) - idx - 1],
                    KeyTime = KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(_opacityIntervalsInSeconds[idx]))
                });
                idx++;
            }

            return doubleAnimationUsingKeyFrames_opacity;
        }

        #endregion

        #region Column Width Animations

        private static double[] _starLengthMultipliers = new double[] { 0.05, 0.15, 0.35, 0.60, 0.85, 0.95, 1.00 };
        private static double[] _colWidthAnimationSecs = new double[] { 0.000, 0.020, 0.040, 0.060, 0.080, 0.100, 0.120 };

        /// <summary>
        /// Will return an animation that, when the column width changes from oldWidth to newWidth, will approxiamte a nice animation timing
        /// </summary>
        public static ObjectAnimationUsingKeyFrames GetColumnWidthChangeAnimation(double oldWidth, double newWidth) {
            // Each frame is oldWidth plus a fraction of the change; e.g. 100 to 200 steps through
            // 105, 115, 135, 160, 185, 195 and 200 over 0.12 s, so the first frame is already 5%
            // of the way. The widths are star units, so they set proportions among columns, not
            // pixels.
            double deltaW = newWidth - oldWidth;
            ObjectAnimationUsingKeyFrames objectAnimationUsingKeyFrames_colwidth = new ObjectAnimationUsingKeyFrames();
            int idx = 0;
            foreach (double mult in _starLengthMultipliers) {
                objectAnimationUsingKeyFrames_colwidth.KeyFrames.Add(new DiscreteObjectKeyFrame(new GridLength(oldWidth + (deltaW * mult), GridUnitType.Star), KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(_colWidthAnimationSecs[idx]))));
                idx++;
            }
            return objectAnimationUsingKeyFrames_colwidth;
        }

        #endregion

        #region Row Height Animations

        /// <summary>
        /// Absolute star heights from 0.97 down to 0, applied whatever height the row had before.
        /// </summary>
        private static double[] _hideRowStarLengths = new double[] { 0.97, 0.92, 0.82, 0.60, 0.35, 0.06, 0.00 };
        private static double[] _hideRowSecs = new double[] { 0.00, 0.020, 0.040, 0.060, 0.080, 0.100, 0.120 };

        public static ObjectAnimationUsingKeyFrames GetHideRowAnimation() {
            // FillBehavior.Stop returns the height to its base value when the animation ends, so
            // the row only stays hidden if the caller sets its final height as well.
            ObjectAnimationUsingKeyFrames objectAnimationUsingKeyFrames_rowheight = new ObjectAnimationUsingKeyFrames { FillBehavior = FillBehavior.Stop };
            int idx = 0;
            foreach (double starL in _hideRowStarLengths) {
                objectAnimationUsingKeyFrames_rowheight.KeyFrames.Add(new DiscreteObjectKeyFrame(new GridLength(starL, GridUnitType.Star), KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(_hideRowSecs[idx]))));
                idx++;
            }
            return objectAnimationUsingKeyFrames_rowheight;
        }

        /// <summary>
        /// Rises to 1 star over 0.18 s, slower than the 0.12 s hide, and also uses
        /// FillBehavior.Stop.
        /// </summary>
        private static double[] _showRowStarLengths = new double[] { 0.03, 0.08, 0.18, 0.40, 0.65, 0.94, 1.00 };
        private static double[] _showRowSecs = new double[] { 0.00, 0.030, 0.060, 0.090, 0.120, 0.150, 0.180 };

        public static ObjectAnimationUsingKeyFrames GetShowRowAnimation() {
            ObjectAnimationUsingKeyFrames objectAnimationUsingKeyFrames_rowheight = new ObjectAnimationUsingKeyFrames { FillBehavior = FillBehavior.Stop };
            int idx = 0;
            foreach (double starL in _showRowStarLengths) {
                objectAnimationUsingKeyFrames_rowheight.KeyFrames.Add(new DiscreteObjectKeyFrame(new GridLength(starL, GridUnitType.Star), KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(_showRowSecs[idx]))));
                idx++;
            }
            return objectAnimationUsingKeyFrames_rowheight;
        }

        #endregion

        #region UpDowns (Fade In/Out)

        /// <summary>
        /// Will return an animation that, when starting at 100% opacity, will smoothly hide the up-down controls by fading them out
        /// </summary>
        public static DoubleAnimation GetHideUpDownControlAnimation(double duration = 500) {
            // duration is in milliseconds; HoldEnd keeps opacity at 0 after the fade until the
            // animation is removed or replaced.
            DoubleAnimation hideModifyingIndicatorTextAnimation = new DoubleAnimation();
            hideModifyingIndicatorTextAnimation.FillBehavior = FillBehavior.HoldEnd;
            hideModifyingIndicatorTextAnimation.Duration = new Duration(System.TimeSpan.FromMilliseconds(duration));
            hideModifyingIndicatorTextAnimation.From = 1.0;
            hideModifyingIndicatorTextAnimation.To = 0.0;
            return hideModifyingIndicatorTextAnimation;
        }

        public static DoubleAnimation GetShowUpDownControlAnimation() {
            DoubleAnimation doubleAnimation_showAnimation = new DoubleAnimation();
            doubleAnimation_showAnimation.FillBehavior = FillBehavior.HoldEnd;
            // A fixed 150 ms fade from 0 to 1, held at full opacity afterwards.
            doubleAnimation_showAnimation.Duration = new Duration(System.TimeSpan.FromMilliseconds(150));
            doubleAnimation_showAnimation.From = 0.0;
            doubleAnimation_showAnimation.To = 1.0;
            return doubleAnimation_showAnimation;
        }
        #endregion
    }
}
