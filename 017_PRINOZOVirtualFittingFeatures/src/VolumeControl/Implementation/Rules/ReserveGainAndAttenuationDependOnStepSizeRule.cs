/*
 * Reacts to a change of the volume control step size. While data is deserialized, it only rebuilds
 * the reserve gain and attenuation limit position maps for the new step size and leaves their
 * positions alone. During normal use, it converts the current reserve gain and attenuation limit
 * from the old step size to the new one. It then writes step size, reserve gain and attenuation
 * limit together in one transaction.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class ReserveGainAndAttenuationDependOnStepSizeRule
    {
        private readonly IVolumeControlFeature _volumeControlFeature;
        private readonly IReserveGainAndAttenuationLimitHelper _reserveGainAndAttenuationLimitHelper;
        private readonly IVolumeControlTransactionAccess _volumeControlTransactionAccess;

        public ReserveGainAndAttenuationDependOnStepSizeRule(IVolumeControlFeature volumeControlFeature,
            IReserveGainAndAttenuationLimitHelper reserveGainAndAttenuationLimitHelper,
            IVolumeControlTransactionAccess volumeControlTransactionAccess)
        {
            _volumeControlFeature = volumeControlFeature.ThrowIfNull(nameof(volumeControlFeature));
            _volumeControlTransactionAccess = volumeControlTransactionAccess.ThrowIfNull(nameof(volumeControlTransactionAccess));
            _reserveGainAndAttenuationLimitHelper = reserveGainAndAttenuationLimitHelper.ThrowIfNull(nameof(reserveGainAndAttenuationLimitHelper));
        }

        public void Apply(PositionChangedEventArgs<int> stepSizePositionChangeInfo)
        {
            // Loading only needs maps that match the stored step size; the stored reserve gain and
            // attenuation limit positions are not translated.
            if (stepSizePositionChangeInfo.IsDeserializing)
            {
                _reserveGainAndAttenuationLimitHelper
                    .SetupPositionMapForReserveGainBasedOnStepSize(stepSizePositionChangeInfo.NewPosition);
                _reserveGainAndAttenuationLimitHelper
                    .SetupPositionMapForAttenuationLimitBasedOnStepSize(stepSizePositionChangeInfo.NewPosition);
            }
            else if (!_volumeControlTransactionAccess.TransactionInProgress)
            {
                // Reached only when no volume control transaction is under way, so step size
                // changes made inside a transaction do not start another translation and
                // transaction.
                var newReserveGainPosition = _reserveGainAndAttenuationLimitHelper
                    .TranslateCurrentReserveGainForStepSize(stepSizePositionChangeInfo.OldPosition,
                        stepSizePositionChangeInfo.NewPosition);
                // With no attenuation limit adjustment, 0 is passed as its position and the helper
                // is not asked to translate.
                var newAttenuationLimitPosition = _volumeControlFeature.AttenuationLimit is null ? 0 : _reserveGainAndAttenuationLimitHelper
                    .TranslateCurrentAttenuationLimitForStepSize(stepSizePositionChangeInfo.OldPosition,
                        stepSizePositionChangeInfo.NewPosition);

                // All three positions go through a single transaction call, with the step size set
                // to the new value.
                _volumeControlTransactionAccess.UpdateVolumeControlAdjustmentPositionsInATransaction(stepSizePositionChangeInfo.NewPosition, newReserveGainPosition, newAttenuationLimitPosition, false);
            }
        }
    }
}
