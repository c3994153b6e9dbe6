using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingViews.AdjustmentBinding;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
    /// <summary>
    /// Represents the two phones glued together with gesture functions for a single gesture.
    /// </summary>
    /// <remarks>
    /// GL4:  Option 2-1
    /// Glued L&R fitting screen :  Ear to Ear functionality needs to be turned on when there are SINGLE Gesture functions on both phones and that SINGLE function is the same.
    /// for example: if the Left phone single double-tap gesture is set to Voice Commands and the Right phone single double-tap gesture is also set to Voice Commands then the Ear to Ear is turned on by default.
    /// </remarks>
    public class BinauralGestureViewModel : PropertyChangedViewModel, IDisposable
    {
        #region Non Public Member Data

        /// <summary>
        /// Gets or sets the child gesture viewmodels.
        /// </summary>
        /// <value>The monaural gestures.</value>
        private PairViewModel<IGestureViewModel> _monauralGestureViewModels;

        /// <summary>
        /// Private variable to hold value for the tap sensitivity adjustment VM
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel _tapSensitivityAdjustmentVM;

        /// <summary>
        /// Hold the value of the sides where the EarToEar is activated.
        /// </summary>
        private Side _isActivatedWithE2E;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BinauralGestureViewModel"/> class.
        /// </summary>
        /// <param name="gestureType">Type of the gesture.</param>
        /// <param name="leftViewModel">Left gesture view model</param>
        /// <param name="rightViewModel">Right gesture view model</param>
        public BinauralGestureViewModel(UserControlGesture gestureType, IGestureViewModel leftViewModel, IGestureViewModel rightViewModel)
        {
            GestureType = gestureType.ThrowIfNull(nameof(GestureType));

            // Each child may carry either this gesture or its transmitter variant; a null child is
            // allowed and skips the check.
            if ((leftViewModel != null && leftViewModel.GestureType != GestureType && leftViewModel.GestureType != gestureType.GetTransmitterGesture())
                || (rightViewModel != null && rightViewModel.GestureType != gestureType && rightViewModel.GestureType != gestureType.GetTransmitterGesture()))
            {
                // If the gesture types don't match, one of the auto-gestures is misconfigured and we are unable to continue.
                throw new ArgumentException($"The gesture type for one or more of the child view models does not match the gesture {gestureType}.");
            }

            GestureName = NGTranslationUtils.GetDormerex2String(gestureType.StringKey());

            MonauralGestureViewModels = new PairViewModel<IGestureViewModel>(leftViewModel, rightViewModel);

            // Only visible children are subscribed, and Dispose unsubscribes under the same
            // visibility test, so the two must stay in step.
            if(leftViewModel != null && leftViewModel.IsVisible)
            {
                leftViewModel.IsActivatedChanged += LeftViewModel_IsActivatedChanged;
            }

            if (rightViewModel != null && rightViewModel.IsVisible)
            {
                rightViewModel.IsActivatedChanged += RightViewModel_IsActivatedChanged;
            }
        }

        /// <summary>
        /// Gets the child gesture view models.
        /// </summary>
        public PairViewModel<IGestureViewModel> MonauralGestureViewModels
        {
            get { return _monauralGestureViewModels; }
            private set { SetProperty(ref _monauralGestureViewModels, value); }
        }

        /// <summary>
        /// Gets the type of the gesture.
        /// </summary>
        /// <value>The type of the gesture.</value>
        public UserControlGesture GestureType { get; }

        /// <summary>
        /// The localized name of the gesture, from PrinoZo.
        /// </summary>
        public string GestureName { get; }

        /// <summary>
        /// Shared view model.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel TapSensitivityAdjustmentVM
        {
            get
            {
                return _tapSensitivityAdjustmentVM;
            }
            set
            {
                SetProperty(ref _tapSensitivityAdjustmentVM, value);
            }
        }

        /// <summary>
        /// Check if tap sensitivity view model is enabled
        /// </summary>
        public bool IsTapSensitivityEnabled
        {
            get
            {

                if (GestureType == UserControlGesture.GestureTap)
                {
                    // Sensitivity is enabled when at least one side has a function other than
                    // Disabled; a null selection counts as not set. Non-tap gestures never enable
                    // it.
                    return MonauralGestureViewModels.Any(g => g.SelectedFunction != null && g.SelectedFunction != UserControlFunction.Disabled);
                }

                return false;
            }

        }

        /// <summary>
        /// Refresh the tap sensitivity view model under this gesture
        /// </summary>
        /// <param name="getUpdatedTapSensitivity"></param>
        public void RefreshTapSensitivityViewModel(Func<BinauralOptionAdjustmentCompositeViewModel, BinauralOptionAdjustmentCompositeViewModel> getUpdatedTapSensitivity)
        {
            // Only the tap gesture owns a sensitivity view model; for other gestures the callback
            // is never invoked and the property stays null.
            if (GestureType == UserControlGesture.GestureTap)
            {
                TapSensitivityAdjustmentVM = getUpdatedTapSensitivity(TapSensitivityAdjustmentVM);
                // IsTapSensitivityEnabled has no backing field, so it is raised here to refresh
                // the binding after the view model is replaced.
                OnPropertyChanged(nameof(IsTapSensitivityEnabled));
            }
        }

        /// <summary>
        /// The functions that are available in the dropdown; the union of the two lists.
        /// </summary>
        public IEnumerable<UserControlFunction> SupportedFunctions
        {
            get
            {
                // A missing side contributes no functions. Distinct removes functions offered by
                // both sides, so the list holds each once.
                var functions = (MonauralGestureViewModels.Left?.EnabledFunctions ?? new List<UserControlFunction>())
                                                  .Concat(MonauralGestureViewModels.Right?.EnabledFunctions ?? new List<UserControlFunction>());
                return functions.Distinct();
            }
        }

        /// <summary>
        /// Gets or sets which side has the e2e selected.
        /// </summary>
        public Side IsActivatedWithE2E
        {
            get
            {
                return _isActivatedWithE2E;
            }
            set
            {
                SetProperty(ref _isActivatedWithE2E, value);
            }
        }

        /// <summary>
        /// Handle the IsActivated change of right side view model to active/de-active E2E
        /// </summary>
        /// <param name="sender">side activated</param>
        /// <param name="e"></param>
        private void RightViewModel_IsActivatedChanged(object sender, EventArgs e)
        {
            SideActivated(Side.Right);
        }

        /// <summary>
        /// Handle the IsActivated change of left side view model to active/de-active E2E
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftViewModel_IsActivatedChanged(object sender, EventArgs e)
        {
            SideActivated(Side.Left);
        }

        /// <summary>
        /// Handle the IsActivated change of gesture view model
        /// </summary>
        /// <param name="side">side activated</param>
        private void SideActivated(Side side)
        {
            // Assumes the side that raised the event is present, since only non-null visible
            // children are subscribed; the other side may be null.
            var sideGesture = MonauralGestureViewModels[side];
            var otherSideGesture = MonauralGestureViewModels[side.GetOtherSide()];
            // Ear to Ear applies only when this side is activated with E2E selected and its
            // function is not one the phone controls, such as a manual emergency alert.
            if (sideGesture.IsActivated && sideGesture.IsE2ESelected && !IsEarToEarControlledByPhone(sideGesture.SelectedFunction))
            {
                IsActivatedWithE2E = side;
                // The other ear follows only when it is visible and has the same function;
                // otherwise E2E is recorded for this side alone.
                if (otherSideGesture != null && otherSideGesture.IsVisible && sideGesture.SelectedFunction == otherSideGesture.SelectedFunction)
                {
                    otherSideGesture.IsActivatedViaEarToEar = true;
                }
                return;
            }

            // When this side leaves E2E the other ear is always released, even if it was set by
            // the other side.
            if (otherSideGesture != null && otherSideGesture.IsVisible)
            {
                otherSideGesture.IsActivatedViaEarToEar = false;
            }

            // Only clears the record if this side owns it, so a deactivation on one side does not
            // drop E2E set from the other.
            if(IsActivatedWithE2E == side)
            {
                IsActivatedWithE2E = Side.None;
            }
        }

        /// <summary>
        /// Check if the given function is controlled by the phone
        /// </summary>
        /// <param name="function">Control function</param>
        /// <returns>True if emergency alert or false otherwise</returns>
        private bool IsEarToEarControlledByPhone(UserControlFunction function)
        {
            return function.IsManualEmergencyAlert();
        }

        /// <summary>
        /// Component Dispose method
        /// </summary>
        public void Dispose()
        {
            // The three adjustments are disposed individually; AttemptDispose is used because they
            // may not be disposable.
            if (TapSensitivityAdjustmentVM != null)
            {
                TapSensitivityAdjustmentVM.LeftAdjustment.AttemptDispose();
                TapSensitivityAdjustmentVM.RightAdjustment.AttemptDispose();
                TapSensitivityAdjustmentVM.ActiveAdjustment.AttemptDispose();
            }

            // Unsubscribe checks visibility as the constructor did; if IsVisible changed since
            // then, the handler may stay attached.
            if (MonauralGestureViewModels.Left?.IsVisible == true)
            {
                MonauralGestureViewModels.Left.IsActivatedChanged -= LeftViewModel_IsActivatedChanged;
            }

            if (MonauralGestureViewModels.Right?.IsVisible == true)
            {
                MonauralGestureViewModels.Right.IsActivatedChanged -= RightViewModel_IsActivatedChanged;
            }

            foreach (IGestureViewModel gesture in MonauralGestureViewModels)
            {
                (gesture as GestureViewModel)?.Dispose();
            }
        }
    }
}
