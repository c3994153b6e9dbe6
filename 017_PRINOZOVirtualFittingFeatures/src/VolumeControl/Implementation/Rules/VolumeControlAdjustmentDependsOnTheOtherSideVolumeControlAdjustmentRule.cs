/*
 * Copies the other side's step size, reserve gain and attenuation limit positions into this side
 * in one transaction when the sides are linked for volume. The link comes either from ear-to-ear
 * user controls or from binaural Bluetooth volume control support. It takes the other side's
 * values as they are instead of choosing the higher or lower one. It also works from other-side
 * objects given once at construction rather than fetched on each call. Apply does nothing while
 * deserializing, while either side has a transaction running, or during a monaural target match.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.TargetMatchNotifier;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class VolumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule
    {
        private readonly IVolumeControlTransactionAccess _volumeControlTransactionAccess;
        private readonly IVolumeControlFeature _otherSideVolumeControlFeature;
        private readonly IVolumeControlTransactionAccess _otherSideVolumeControlTransactionAccess;
        private readonly IUserControlsFeature _thisSideUserControlFeature;
        private readonly ITargetMatchNotifier _thisSideTargetMatchNotifier;
        private readonly ITargetMatchNotifier _otherSideTargetMatchNotifier;
        private readonly Func<bool> _supportsBinauralBluetoothVolumeControlFunc;

        #region Constructor 
        public VolumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule(IVolumeControlTransactionAccess volumeControlTransactionAccess,
            IVolumeControlFeature otherSideVolumeControlFeature,
            IVolumeControlTransactionAccess otherSideVolumeControlTransactionAccess,
            IUserControlsFeature userControlFeature, ITargetMatchNotifier thisSideTargetMatchNotifier,
            ITargetMatchNotifier otherSideTargetMatchNotifier, Func<bool> supportsBinauralBluetoothVolumeControl)
        {
            _volumeControlTransactionAccess = volumeControlTransactionAccess.ThrowIfNull(nameof(volumeControlTransactionAccess));
            _otherSideVolumeControlFeature = otherSideVolumeControlFeature.ThrowIfNull(nameof(otherSideVolumeControlFeature));
            _supportsBinauralBluetoothVolumeControlFunc = supportsBinauralBluetoothVolumeControl.ThrowIfNull(nameof(supportsBinauralBluetoothVolumeControl));
            // The other side's transaction access, the user controls and both target match
            // notifiers are not null-checked; the code below treats a null as no transaction, not
            // linked and no match.
            _otherSideVolumeControlTransactionAccess = otherSideVolumeControlTransactionAccess;
            _thisSideUserControlFeature = userControlFeature;
            _thisSideTargetMatchNotifier = thisSideTargetMatchNotifier;
            _otherSideTargetMatchNotifier = otherSideTargetMatchNotifier;
        }
        #endregion

        public void Apply(bool isDeserializing)
        {
            // Returning while a transaction runs on either side keeps changes made inside that
            // transaction from starting another copy.
            if (isDeserializing || _volumeControlTransactionAccess.TransactionInProgress || _otherSideVolumeControlTransactionAccess?.TransactionInProgress == true)
            {
                return;
            }

            if (IsMonauralTargetMatchInProgress())
            {
                return;
            }

            // The link check runs only after the transaction and target match checks have passed.
            if (AreSidesLinkedForVolumeControl() || _supportsBinauralBluetoothVolumeControlFunc())
            {
                // Missing other-side adjustments pass null positions through the null-conditional
                // reads.
                _volumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(_otherSideVolumeControlFeature.StepSize?.Position,
                    _otherSideVolumeControlFeature.ReserveGain?.Position, _otherSideVolumeControlFeature.AttenuationLimit?.Position, false);
            }
            
        }

        private bool AreSidesLinkedForVolumeControl()
        {
            return _thisSideUserControlFeature?.IsUserControlEarToEarSet(UserControlFunctionType.NonMemoryVolume) == true ||
                _thisSideUserControlFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume) == true;
        }

        private bool IsMonauralTargetMatchInProgress()
        {
            // True only when a side whose target match is in progress has a Monaural context; no
            // match, or only binaural matches, gives false.
            return ((_thisSideTargetMatchNotifier?.TargetMatchInProgress ?? false) || (_otherSideTargetMatchNotifier?.TargetMatchInProgress ?? false)) && 
                   ((_thisSideTargetMatchNotifier?.TargetMatchInProgress == true && _thisSideTargetMatchNotifier.TargetMatchContext == TargetMatchContext.Monaural) ||
                   ((_otherSideTargetMatchNotifier?.TargetMatchInProgress ?? false) && 
                    _otherSideTargetMatchNotifier?.TargetMatchContext == TargetMatchContext.Monaural));
        }
    }
}
