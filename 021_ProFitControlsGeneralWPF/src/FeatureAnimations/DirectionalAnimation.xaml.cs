/*
 * Animates a directionality indicator with a right side, a left side and a combined binaural view,
 * all driven by storyboards kept in animationCanvas.Resources. Callers can play one-shot
 * transitions (clear, omni to directional, directional to omni) per side or for both sides. They
 * can also start or stop a dynamic animation per side. The two _is...Animating flags let the start
 * and stop methods swap between the single-side and binaural dynamic storyboards instead of
 * stacking them. The mode properties reshape the green pie slices and stop a side's dynamic
 * animation when it leaves Dynamic. CurrentSide hides the side that is not in use and clips the
 * centre highlight to match.
 */
using ProFit.Framework.Components;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ProFit.Controls.General.WPF.FeatureAnimations {
    /// <summary>
    /// Interaction logic for DirectionalAnimation.xaml
    /// </summary>
    public partial class DirectionalAnimation : Viewbox {
        // Private Fields
        private DirectionalityMode _rightSideDirectionalityMode = DirectionalityMode.Dynamic;
        /// <summary>
        /// Both modes start at Dynamic, so a first assignment of Dynamic is ignored by the setters
        /// and the pie slices keep their XAML shape.
        /// </summary>
        private DirectionalityMode _leftSideDirectionalityMode = DirectionalityMode.Dynamic;
        /// <summary>
        /// Each flag is true between a side's Start...Side and Stop...Side calls. Every start and
        /// stop method reads the other side's flag to choose between a single-side and the binaural
        /// dynamic storyboard.
        /// </summary>
        private bool _isRightSideAnimating;
        private bool _isLeftSideAnimating;
        /// <summary>
        /// Starts as Binaural, so assigning Binaural first changes nothing and the XAML visibility
        /// and clip stay in place.
        /// </summary>
        private FittingSide _currentSide = FittingSide.Binaural;
        // Constuctor
        public DirectionalAnimation() {
            // InitializeComponent must run before any method here, since they all read storyboards
            // and elements from the loaded XAML.
            InitializeComponent();
        }

        // Public methods

        #region Right Side
        public void ClearRight() {
            ((Storyboard)this.animationCanvas.Resources["clearRightStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }
        /// <summary>
        /// Each one-shot method begins its storyboard as controllable on animationCanvas with
        /// SnapshotAndReplace, taking over the animated properties from their current values. None
        /// of these methods touches the dynamic flags or the mode properties.
        /// </summary>
        public void StartRightOmniToDirectional() {
            ((Storyboard)this.animationCanvas.Resources["rightOmniToDirectionalStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Pairs with StartRightOmniToDirectional. Because of SnapshotAndReplace, calling it
        /// mid-transition reverses from wherever the other storyboard had reached.
        /// </summary>
        public void StartRightDirectionalToOmni() {
            ((Storyboard)this.animationCanvas.Resources["rightDirectionalToOmniStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }
        #endregion // Right Side

        #region Left Side
        /// <summary>
        /// Same pattern as ClearRight, using the left clear storyboard.
        /// </summary>
        public void ClearLeft() {
            ((Storyboard)this.animationCanvas.Resources["clearLeftStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }
        public void StartLeftOmniToDirectional() {
            ((Storyboard)this.animationCanvas.Resources["leftOmniToDirectionalStoryboard"]).Begin(this.animationCanvas, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        public void StartLeftDirectionalToOmni() {
            ((Storyboard)this.animationCanvas.Resources["leftDirectionalToOmniStoryboard"]).Begin(this.animationCanvas, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }
        #endregion // Left Side

        #region Binaural
        /// <summary>
        /// Same pattern for the binaural storyboards, which are separate resources from the
        /// per-side ones.
        /// </summary>
        public void ClearBinaural() {
            ((Storyboard)this.animationCanvas.Resources["clearBinauralStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void StartBinauralOmniToDirectional() {
            ((Storyboard)this.animationCanvas.Resources["binauralOmniToDirectionalStoryboard"]).Begin(this.animationCanvas, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }

        public void StartBinauralDirectionalToOmni() {
            ((Storyboard)this.animationCanvas.Resources["binauralDirectionalToOmniStoryboard"]).Begin(this.animationCanvas, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace, true);
        }
        #endregion // Binaural

        #region Dynamic
        /// <summary>
        /// A repeated call while the right side is already animating does nothing. Example:
        /// StartLeftSide, then StartRightSide, then StopLeftSide runs leftDynamic, then swaps it
        /// for binauralDynamic, then swaps that for rightDynamic.
        /// </summary>
        public void StartRightSide() {
            if (!_isRightSideAnimating) {
                // The Dynamic branch of the setter only reshapes the pie slice and does not call
                // StopRightSide, so this assignment cannot loop back into a stop.
                RightSideDirectionalityMode = DirectionalityMode.Dynamic;

                // If the left side is not animating, start the right side dynamic animation.
                if (!_isLeftSideAnimating) {
                    ((Storyboard)this.animationCanvas.Resources["rightDynamicStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                }
                else {
                    // Otherwise, remove the left dynamic animation and transition into the binaural animation.
                    ((Storyboard)this.animationCanvas.Resources["leftDynamicStoryboard"]).Remove(this.animationCanvas);
                    ((Storyboard)this.animationCanvas.Resources["binauralDynamicStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                }

                // Set only after the storyboard choice, because the stop methods rely on this flag
                // being true to undo what was begun here.
                _isRightSideAnimating = true;
            }
        }

        /// <summary>
        /// Does nothing if the right side is not running, which makes the call from the mode setter
        /// harmless when no dynamic animation exists.
        /// </summary>
        public void StopRightSide() {
            if (_isRightSideAnimating) {
                // If the left side is not animating, remove the entire dynamic animation
                if (!_isLeftSideAnimating) {
                    ((Storyboard)this.animationCanvas.Resources["rightDynamicStoryboard"]).Remove(this.animationCanvas);
                }
                else {
                    // Otherwise, remove the right dynamic animation and transition into the left dynamic animation.
                    ((Storyboard)this.animationCanvas.Resources["binauralDynamicStoryboard"]).Remove(this.animationCanvas);
                    ((Storyboard)this.animationCanvas.Resources["leftDynamicStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                }

                // Cleared after the handover, so StartLeftSide or StopLeftSide called afterwards
                // sees only the left side running.
                _isRightSideAnimating = false;
            }
        }

        /// <summary>
        /// Mirror of StartRightSide with the sides swapped. The mode is set to Dynamic before the
        /// flag is raised.
        /// </summary>
        public void StartLeftSide() {
            if (!_isLeftSideAnimating) {
                LeftSideDirectionalityMode = DirectionalityMode.Dynamic;

                // If the right side is not animating, start the left side dynamic animation.
                if (!_isRightSideAnimating) {
                    ((Storyboard)this.animationCanvas.Resources["leftDynamicStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                }
                else {
                    // Otherwise, remove the right dynamic animation and transition into the binaural animation.
                    ((Storyboard)this.animationCanvas.Resources["rightDynamicStoryboard"]).Remove(this.animationCanvas);
                    ((Storyboard)this.animationCanvas.Resources["binauralDynamicStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                }
                _isLeftSideAnimating = true;
            }

        }

        /// <summary>
        /// Mirror of StopRightSide: with both sides running, binauralDynamic is replaced by
        /// rightDynamic.
        /// </summary>
        public void StopLeftSide() {
            if (_isLeftSideAnimating) {
                // If the right side is not animating, remove the entire dynamic animation
                if (!_isRightSideAnimating) {
                    ((Storyboard)this.animationCanvas.Resources["leftDynamicStoryboard"]).Remove(this.animationCanvas);
                }
                else {
                    // Otherwise, remove the left dynamic animation and transition into the right dynamic animation.
                    ((Storyboard)this.animationCanvas.Resources["binauralDynamicStoryboard"]).Remove(this.animationCanvas);
                    ((Storyboard)this.animationCanvas.Resources["rightDynamicStoryboard"]).Begin(this.animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                }

                _isLeftSideAnimating = false;
            }
        }
        #endregion // Dynamic
        // Public properties

        public DirectionalityMode RightSideDirectionalityMode {
            get { return _rightSideDirectionalityMode; }
            set {
                // The field is written before the stop call, so StopRightSide runs with the new
                // mode already stored. Dynamic and Omni give the same slice, Angle 180 at
                // RotationAngle 270. Directional narrows it to Angle 20 at RotationAngle 110.
                if (_rightSideDirectionalityMode != value) {
                    _rightSideDirectionalityMode = value;
                    if (value == DirectionalityMode.Dynamic) {
                        this.rightGreenPieSlice.Angle = 180;
                        this.rightGreenPieSlice.RotationAngle = 270;
                    }
                    else if (value == DirectionalityMode.Directional) {
                        this.rightGreenPieSlice.Angle = 20;
                        this.rightGreenPieSlice.RotationAngle = 110;
                        // Leaving Dynamic ends the side's dynamic animation. If the left side is
                        // still running, StopRightSide hands over from binauralDynamic to
                        // leftDynamic.
                        StopRightSide();
                    }
                    else if (value == DirectionalityMode.Omni) {
                        this.rightGreenPieSlice.Angle = 180;
                        this.rightGreenPieSlice.RotationAngle = 270;
                        StopRightSide();
                    }
                }
            }
        }

        public DirectionalityMode LeftSideDirectionalityMode {
            get { return _leftSideDirectionalityMode; }
            set {
                // The left slice keeps RotationAngle 90 in every mode, and only Angle changes: 180
                // for Dynamic and Omni, 20 for Directional.
                if (_leftSideDirectionalityMode != value) {
                    _leftSideDirectionalityMode = value;
                    if (value == DirectionalityMode.Dynamic) {
                        this.leftGreenPieSlice.Angle = 180;
                        this.leftGreenPieSlice.RotationAngle = 90;
                    }
                    else if (value == DirectionalityMode.Directional) {
                        this.leftGreenPieSlice.Angle = 20;
                        this.leftGreenPieSlice.RotationAngle = 90;
                        // Leaving Dynamic stops the left dynamic animation. If the right side
                        // still runs, rightDynamic takes over from binauralDynamic.
                        StopLeftSide();
                    }
                    else if (value == DirectionalityMode.Omni) {
                        this.leftGreenPieSlice.Angle = 180;
                        this.leftGreenPieSlice.RotationAngle = 90;
                        StopLeftSide();
                    }
                }
            }
        }

        public FittingSide CurrentSide {
            get { return _currentSide; }
            set {
                if (_currentSide != value) {
                    _currentSide = value;
                    // Undefined and MirrorImage are shown like Binaural. A value with no case here
                    // is stored but leaves visibility and clip as they were.
                    switch (_currentSide) {
                        case FittingSide.Undefined:
                        case FittingSide.MirrorImage:
                        case FittingSide.Binaural:
                            this.rightGrayPath.Visibility = System.Windows.Visibility.Visible;
                            this.rightGreenPieSlice.Visibility = System.Windows.Visibility.Visible;
                            this.leftGrayPath.Visibility = System.Windows.Visibility.Visible;
                            this.leftGreenPieSlice.Visibility = System.Windows.Visibility.Visible;
                            // A null clip shows the whole centre ellipse again after a single-side
                            // clip.
                            this.centerHighlightEllipse.Clip = null;
                            break;
                        case FittingSide.Right:
                            this.rightGrayPath.Visibility = System.Windows.Visibility.Visible;
                            this.rightGreenPieSlice.Visibility = System.Windows.Visibility.Visible;
                            // Only visibility and clip change here. Any dynamic storyboard and
                            // flag of the hidden side are left running.
                            this.leftGrayPath.Visibility = System.Windows.Visibility.Collapsed;
                            this.leftGreenPieSlice.Visibility = System.Windows.Visibility.Collapsed;
                            // If the resource under this key is not a Geometry, the cast throws.
                            this.centerHighlightEllipse.Clip = (Geometry)animationCanvas.Resources["rightSideClipGeometry"];
                            break;
                        case FittingSide.Left:
                            this.rightGrayPath.Visibility = System.Windows.Visibility.Collapsed;
                            this.rightGreenPieSlice.Visibility = System.Windows.Visibility.Collapsed;
                            this.leftGrayPath.Visibility = System.Windows.Visibility.Visible;
                            this.leftGreenPieSlice.Visibility = System.Windows.Visibility.Visible;
                            this.centerHighlightEllipse.Clip = (Geometry)animationCanvas.Resources["leftSideClipGeometry"];
                            break;
                    }
                }
            }
        }
    }
}
