/*
 * Brings both sides' volume control settings to common values when the two aids are linked for
 * volume, either through the ear-to-ear user control or through binaural Bluetooth volume control
 * support. Apply takes the higher attenuation limit and the lower reserve gain and step size of
 * the two sides. It writes the same three values to this side and then to the other side, each in
 * its own transaction. The other side's feature, transaction access and target match notifier are
 * fetched through delegates at each use. Nothing happens during deserialization, without an other
 * side, during a monaural target match, in test mode, or when either side cannot control volume.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.TargetMatchNotifier;
using PRINOZO.VirtualFitting.Features.UserControls;
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class SynchronizeVolumeControlSettingsForBinauralFittingRule
    {
        /// <summary>
        /// Not null-checked; a null value makes AreSidesLinkedForVolumeControl return false.
        /// </summary>
        private readonly IUserControlsFeature _thisSideUserControls;
        private readonly IFittingConfigurationFeature _thisSideFittingConfigurationFeature;
        private readonly IVolumeControlFeature _thisSideVolumeControl;
        private readonly Func<IVolumeControlFeature> _getOtherSideVolumeControl;
        private readonly IVolumeControlTransactionAccess _thisSideVolumeControlTransactionAccess;
        private readonly Func<IVolumeControlTransactionAccess> _getOtherSideVolumeControlTransactionAccess;
        /// <summary>
        /// Not null-checked; a null notifier counts as no target match on this side.
        /// </summary>
        private readonly ITargetMatchNotifier _thisSideTargetMatchNotifier;
        private readonly Func<ITargetMatchNotifier> _getOtherSideTargetMatchNotifier;
        private readonly Func<bool> _supportsBinauralBluetoothVolumeControlFunc;

        public SynchronizeVolumeControlSettingsForBinauralFittingRule(IVolumeControlFeature thisSideVolumeControlFeature,
            Func<IVolumeControlFeature> getOtherSideVolumeControlFeature,
            IUserControlsFeature thisSideUserControlFeature,
            IFittingConfigurationFeature thisSideFittingConfigurationFeature,
            IVolumeControlTransactionAccess thisSideVolumeControlTransactionAccess,
            Func<IVolumeControlTransactionAccess> otherSideVolumeControlTransactionAccess,
            ITargetMatchNotifier thisSideTargetMatchNotifier,
            Func<ITargetMatchNotifier> getOtherSideTargetMatchNotifier,
            Func<bool> supportsBinauralBluetoothVolumeControl)
        {
            _thisSideVolumeControl = thisSideVolumeControlFeature.ThrowIfNull(nameof(thisSideVolumeControlFeature));
            _getOtherSideVolumeControl = getOtherSideVolumeControlFeature.ThrowIfNull(nameof(getOtherSideVolumeControlFeature));
            _thisSideVolumeControlTransactionAccess = thisSideVolumeControlTransactionAccess.ThrowIfNull(nameof(thisSideVolumeControlTransactionAccess));
            _getOtherSideVolumeControlTransactionAccess = otherSideVolumeControlTransactionAccess.ThrowIfNull(nameof(otherSideVolumeControlTransactionAccess));
            _thisSideUserControls = thisSideUserControlFeature;
            _thisSideFittingConfigurationFeature = thisSideFittingConfigurationFeature.ThrowIfNull(nameof(thisSideFittingConfigurationFeature));
            _thisSideTargetMatchNotifier = thisSideTargetMatchNotifier;
            _getOtherSideTargetMatchNotifier = getOtherSideTargetMatchNotifier;
            _supportsBinauralBluetoothVolumeControlFunc = supportsBinauralBluetoothVolumeControl.ThrowIfNull(nameof(supportsBinauralBluetoothVolumeControl));
        }

        public void Apply(bool isDeserializing)
        {
            if (isDeserializing)
            {
                return;
            }
            // Both other-side delegates are called before the null check; only the volume control
            // result is tested for null.
            var otherSideVolumeControl = _getOtherSideVolumeControl();
            var otherSideVolumeControlTransaction = _getOtherSideVolumeControlTransactionAccess();

            if (otherSideVolumeControl is null)
            {
                return;
            }
            
            if ((AreSidesLinkedForVolumeControl() || _supportsBinauralBluetoothVolumeControlFunc()) && !IsMonauralTargetMatchInProgress() && !_thisSideFittingConfigurationFeature.IsAidInTestMode)
            {
                // Both sides must be able to control volume; otherwise neither side is changed.
                if (!_thisSideVolumeControl.CanAnythingControlVolume || !otherSideVolumeControl.CanAnythingControlVolume) return;

                // Attenuation limit takes the higher of the two positions, and reserve gain and
                // step size take the lower, so both aids end up with the same values. Example:
                // attenuation 3 and 5, reserve 8 and 6, and step 2 and 4 give 5, 6 and 2.
                int? attenuationLimit = GetHigherPosition(_thisSideVolumeControl.AttenuationLimit, otherSideVolumeControl.AttenuationLimit);
                int? reserveGain = GetLowerPosition(_thisSideVolumeControl.ReserveGain, otherSideVolumeControl.ReserveGain);
                int? stepSize = GetLowerPosition(_thisSideVolumeControl.StepSize, otherSideVolumeControl.StepSize);

                // This side is updated first, then the other side with the same values; a null is
                // passed on where neither side has that adjustment.
                _thisSideVolumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(stepSize,
                    reserveGain, attenuationLimit, false);

                otherSideVolumeControlTransaction.UpdateVolumeControlAdjustmentPositionsInATransaction(stepSize,
                    reserveGain, attenuationLimit, false);
            }
            
        }

        private static int? GetHigherPosition(IAdjustment<int> thisSideAdjustment, IAdjustment<int> otherSideAdjustment)
        {
            // Null only when both are missing; a missing side counts as position 0, so 4 and a
            // missing side give 4.
            return (thisSideAdjustment is null && otherSideAdjustment is null)
                ? (int?) null
                : Math.Max(thisSideAdjustment?.Position ?? 0, otherSideAdjustment?.Position ?? 0);
        }
        
        private static int? GetLowerPosition(IAdjustment<int> thisSideAdjustment, IAdjustment<int> otherSideAdjustment)
        {
            // Null only when both are missing; a missing side is replaced by the other side's
            // position, so the present side's value is returned, for example 4 and a missing side
            // give 4.
            return (thisSideAdjustment is null && otherSideAdjustment is null)
                ? (int?) null
                : Math.Min(thisSideAdjustment?.Position ?? otherSideAdjustment.Position, otherSideAdjustment?.Position ?? thisSideAdjustment.Position);
        }
        
        private bool AreSidesLinkedForVolumeControl()
        {
            // Linked when this side's non-memory volume user control is set ear-to-ear, or when
            // this side has the other side's Volume ear-to-ear function enabled; a null user
            // controls feature gives false.
            return _thisSideUserControls?.IsUserControlEarToEarSet(UserControlFunctionType.NonMemoryVolume) == true ||
                   _thisSideUserControls?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume) == true;
        }

        private bool IsMonauralTargetMatchInProgress()
        {
            var otherSideTargetMatchNotifier = _getOtherSideTargetMatchNotifier();
            // True only when a side whose target match is in progress has a Monaural context; no
            // match, or only binaural matches, gives false. The other side's notifier is fetched
            // once per call and may be null.
            return ((_thisSideTargetMatchNotifier?.TargetMatchInProgress ?? false) ||
                   (otherSideTargetMatchNotifier != null && otherSideTargetMatchNotifier.TargetMatchInProgress)) && 
                   ((_thisSideTargetMatchNotifier?.TargetMatchInProgress == true && _thisSideTargetMatchNotifier.TargetMatchContext == TargetMatchContext.Monaural) ||
                   (otherSideTargetMatchNotifier?.TargetMatchInProgress == true && otherSideTargetMatchNotifier.TargetMatchContext == TargetMatchContext.Monaural));
        }
    }
}
