/*
 * Drives an indicator for two sides that are controlled on their own, each moving between
 * Directional, Omni and Disabled. Each side's property setter compares the old value with the new
 * one and picks storyboards from animationCanvas.Resources. It removes the storyboards whose
 * effect must end and begins the one that animates into the new mode. The backing fields hold the
 * last mode set, because that old value decides the transition. Once the control is loaded, it
 * switches its host window to software rendering.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ProFit.Controls.General.WPF.FeatureAnimations {
    /// <summary>
    /// Interaction logic for DestinyDirectionalAnimation.xaml
    /// </summary>
    public partial class DestinyDirectionalAnimation : Viewbox {
        /// <summary>
        /// Both sides start at the enum's default value with no storyboard running, and the first
        /// assignment to either property treats that value as the previous mode.
        /// </summary>
        private DestinyDirectionalityMode _rightSideDirectionalityMode;
        private DestinyDirectionalityMode _leftSideDirectionalityMode;

        // Public properties

        public DestinyDirectionalityMode RightSideDirectionalityMode {
            get { return _rightSideDirectionalityMode; }
            // This setter has no equality check, unlike the left one, so assigning the current
            // mode replays its transition. For example, Directional to Directional removes the
            // disabled storyboard and begins snap-to-directional again.
            set {
                // Every Begin here passes isControllable true on animationCanvas, which is what
                // lets a later Remove on the same canvas stop that storyboard. SnapshotAndReplace
                // starts the new storyboard from the values currently on screen instead of
                // jumping.
                if (value == DestinyDirectionalityMode.Directional) {
                    if (_rightSideDirectionalityMode == DestinyDirectionalityMode.Omni) {
                        ((Storyboard)this.animationCanvas.Resources["rightOmniToDirectionalStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    }
                    else {
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDisabledStoryboard"]).Remove(animationCanvas);
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDirectionalStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    }
                }
                else if (value == DestinyDirectionalityMode.Omni) {
                    // Going from Directional to Omni removes the snap storyboard and animates
                    // back. From any other mode only the disabled storyboard is removed, so its
                    // properties fall back to their non-animated values.
                    if (_rightSideDirectionalityMode == DestinyDirectionalityMode.Directional) {
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDirectionalStoryboard"]).Remove(animationCanvas);
                        ((Storyboard)this.animationCanvas.Resources["rightDirectionalToOmniStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    }
                    else {
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDisabledStoryboard"]).Remove(animationCanvas);
                    }
                }
                else if (value == DestinyDirectionalityMode.Disabled) {
                    // Leaving Directional removes both storyboards that may have produced it
                    // before snapping to disabled, so neither keeps holding its final values
                    // underneath.
                    if (_rightSideDirectionalityMode == DestinyDirectionalityMode.Directional) {
                        ((Storyboard)this.animationCanvas.Resources["rightOmniToDirectionalStoryboard"]).Remove(animationCanvas);
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDirectionalStoryboard"]).Remove(animationCanvas);
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDisabledStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    }
                    else {
                        ((Storyboard)this.animationCanvas.Resources["rightSnapToDisabledStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    }
                }
                // Stored last, because every branch above reads the old value.
                _rightSideDirectionalityMode = value;
            }
        }

        public DestinyDirectionalityMode LeftSideDirectionalityMode {
            get { return _leftSideDirectionalityMode; }
            set {
                // Assigning the mode already held does nothing, so no left storyboard is replayed.
                if (_leftSideDirectionalityMode != value) {
                    if (value == DestinyDirectionalityMode.Directional) {
                        if (_leftSideDirectionalityMode == DestinyDirectionalityMode.Omni) {
                            ((Storyboard)this.animationCanvas.Resources["leftOmniToDirectionalStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                        }
                        else {
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDisabledStoryboard"]).Remove(animationCanvas);
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDirectionalStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                        }
                    }
                    else if (value == DestinyDirectionalityMode.Omni) {
                        if (_leftSideDirectionalityMode == DestinyDirectionalityMode.Directional) {
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDirectionalStoryboard"]).Remove(animationCanvas);
                            ((Storyboard)this.animationCanvas.Resources["leftDirectionalToOmniStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                        }
                        else {
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDisabledStoryboard"]).Remove(animationCanvas);
                        }
                    }
                    else if (value == DestinyDirectionalityMode.Disabled) {
                        if (_leftSideDirectionalityMode == DestinyDirectionalityMode.Directional) {
                            ((Storyboard)this.animationCanvas.Resources["leftOmniToDirectionalStoryboard"]).Remove(animationCanvas);
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDirectionalStoryboard"]).Remove(animationCanvas);
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDisabledStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                        }
                        else {
                            ((Storyboard)this.animationCanvas.Resources["leftSnapToDisabledStoryboard"]).Begin(animationCanvas, HandoffBehavior.SnapshotAndReplace, true);
                        }
                    }

                    _leftSideDirectionalityMode = value;
                }
            }
        }

        // Constructors

        public DestinyDirectionalAnimation() {
            InitializeComponent();

            // The lookup runs in Loaded because FromVisual finds a source only once the element is
            // connected to a presentation source.
            Loaded += (o, e) => {
                var source = PresentationSource.FromVisual(this);
                var target = source.CompositionTarget as HwndTarget;
                // RenderMode on an HwndTarget applies to the whole window, so every element in it
                // renders in software, not only this control. When the composition target is not
                // an HwndTarget, rendering is left as it was.
                if (target != null) {
                    target.RenderMode = RenderMode.SoftwareOnly;
                }
            };
        }
    }
}
