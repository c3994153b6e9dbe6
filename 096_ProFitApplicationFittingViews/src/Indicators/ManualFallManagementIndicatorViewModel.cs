/*
 * Makes the fall-management indicator depend on the manual alert user control: the indicator
 * counts as supported, and is force-enabled, only while the current instrument reports ManualAlert
 * as an enabled user control function. While active, it listens to the extended-press gesture of
 * each instrument on a supported side, so reassigning that gesture recomputes the forced state.
 * Deactivation removes the same listeners.
 */
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Indicators
{
    public class ManualFallManagementIndicatorViewModel : FallManagementIndicatorViewModel
    {
        public ManualFallManagementIndicatorViewModel(FallManagementIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
        }

        protected override void SetActive()
        {
            base.SetActive();

            foreach (IFittingInstrument fi in Instruments.Where(fi => SupportedSide.IsSideIncluded(fi.Side)))
            {
                PRINOZO.VirtualFitting.Features.UserControls.IGestureAdjustment gestureExtendedPress = null;
                // Only instruments on a side that the supported side includes are wired. If an
                // instrument has no hearing aid, no user-controls feature or no extended-press
                // gesture, gestureExtendedPress stays null and that instrument is skipped.
                fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out gestureExtendedPress);
                if (gestureExtendedPress != null)
                {
                    gestureExtendedPress.PositionChanged += GestureExtendedPress_PositionChangeAttempted;
                }
            }

            // Runs after subscribing so the forced state matches the gesture assignment at
            // activation, not only after the next gesture change.
            RefreshIsForceEnabled();
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            foreach (IFittingInstrument fi in Instruments.Where(fi => SupportedSide.IsSideIncluded(fi.Side)))
            {
                PRINOZO.VirtualFitting.Features.UserControls.IGestureAdjustment gestureExtendedPress = null;
                fi.VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.Gestures.TryGetValue(UserControlGesture.GestureExtendedPress, out gestureExtendedPress);
                if (gestureExtendedPress != null)
                {
                    gestureExtendedPress.PositionChanged -= GestureExtendedPress_PositionChangeAttempted;
                }
            }
        }

        public override bool IsIndicatorSupported
        {
            get { return IsManualAlertAssignedToExtendedPress; }
        }

        private bool IsManualAlertAssignedToExtendedPress
        {
            // Reads only the current instrument, not each side. A null hearing aid or a missing
            // feature yields false through the null-conditional chain and the ?? false fallback.
            get { return GetACurrentFittingInstrument().VirtualHearingAid?.GetComponent<IUserControlsFeature>()?.IsUserControlEnabled(UserControlFunction.ManualAlert) ?? false; }
        }

        private void RefreshIsForceEnabled()
        {
            IsForceEnabled = IsManualAlertAssignedToExtendedPress;
        }

        private void GestureExtendedPress_PositionChangeAttempted(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<UserControlFunction> e)
        {
            RefreshIsForceEnabled();
        }
    }
}
