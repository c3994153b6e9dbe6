/*
 * Sets user-control best-fit defaults. Ear-to-ear gesture settings follow whether the aid is
 * paired, and any known patient age group disables touch-tone remote control and the rotate
 * gesture. On the second side of a binaural fit, the run writes the other side's ear-to-ear
 * settings; on any other run, it writes this side's own. The sub-service runs after the volume
 * control and tinnitus sub-services. OverrideDefaultUserControlsOnInitialFittingForSomeCatalogs
 * separately replaces positions with catalog defaults when a catalog id was given.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.UserControls.Implementation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class UserControlsBestFitSubService : BestFitSubServiceBase, IUserControlsBestFitSubService
    {
        private readonly IUserControlsFeature _userControlsFeature;
        /// <summary>
        /// Null means OverrideDefaultUserControlsOnInitialFittingForSomeCatalogs does nothing.
        /// </summary>
        private readonly int? _catalogId;
        [NeedsBinauralDependency]
        private readonly IUserControlsFeature _otherSideUserControlsFeature;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        public UserControlsBestFitSubService(IUserControlsFeature userControlsFeature, IFittingConfigurationFeature fittingConfigurationFeature, IUserControlsFeature otherSideUserControlsFeature = null, int? catalogId = null)
        {
            _userControlsFeature = userControlsFeature.ThrowIfNull(nameof(userControlsFeature));
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _catalogId = catalogId;
        }

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // Read once, so whichever side's gestures are written get the same paired state.
            var isAidPaired = _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired();

            // Example: on the binaural second side with an other-side feature present, only this
            // branch runs and this side's gestures stay untouched; with no other-side feature,
            // only the next branch runs, whatever the side context.
            if (bestFitSideContext == BestFitSideContext.BinauralSecondSide && _otherSideUserControlsFeature != null)
            {
                // Only gestures whose ear-to-ear adjustment exists and is enabled are written.
                foreach (var gestureAdjustment in _otherSideUserControlsFeature.Gestures.Values
                                                                                        .Where(x => x.EarToEarAdjustment?.Enabled ?? false))
                {
                    gestureAdjustment.EarToEarAdjustment.Position = isAidPaired;
                }
            }

            // This is true in every case the previous condition rejects, so each call writes
            // exactly one feature's gestures.
            if (bestFitSideContext != BestFitSideContext.BinauralSecondSide && _otherSideUserControlsFeature != null
                                                                            || _otherSideUserControlsFeature is null)
            {
                foreach (var gestureAdjustment in _userControlsFeature.Gestures.Values
                                                                                .Where(x => x.EarToEarAdjustment?.Enabled ?? false))
                {
                    gestureAdjustment.EarToEarAdjustment.Position = isAidPaired;
                }
            }

            // Any specific age group turns off touch-tone remote control and rotate gestures. Unknown
            // leaves them unchanged.
            if (patientAgeGroup != PatientAgeGroup.Unknown)
            {
                // The null-conditional access skips this write when the feature has no touch-tone
                // adjustment.
                _userControlsFeature.IsTouchToneRemoteControlEnabled?.TrySetPosition(false);

                // Checked first because the write goes through the indexer and the rotate gesture
                // may be absent.
                if (_userControlsFeature.Gestures.ContainsKey(UserControlGesture.GestureRotate))
                {
                    _userControlsFeature.Gestures[UserControlGesture.GestureRotate].Position = UserControlFunction.Disabled;
                }
            }
        }

        /// <summary>
        /// A new list is built on each read; both listed sub-services must run before this one.
        /// </summary>
        public override IReadOnlyList<Type> NeedsToRunAfter => new List<Type> { typeof(VolumeControlBestFitSubService), typeof(TinnitusBestFitSubService) };

        public void OverrideDefaultUserControlsOnInitialFittingForSomeCatalogs()
        {
            // The paired state is read at call time and passed along with the catalog id.
            if (_catalogId != null)
            {
                var isAidPaired = _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired();
                _userControlsFeature.OverridePositionsWithCatalogDefaults(_catalogId.Value, isAidPaired);
            }
        }
    }
}
