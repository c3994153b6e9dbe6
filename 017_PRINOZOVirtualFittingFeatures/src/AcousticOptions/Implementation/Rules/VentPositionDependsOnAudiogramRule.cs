using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    /// <summary>
    /// Picks a default vent from the audiogram of the fitted side when a vent choice is needed.
    /// </summary>
    public class VentPositionDependsOnAudiogramRule
    {
        private readonly IReadOnlyAdjustment<Earbud> _earbudAdjustment;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;

        public VentPositionDependsOnAudiogramRule(
            IFittingConfigurationFeature fittingConfigurationFeature,
            IPatientInformationFeature patientInformationFeature, 
            IReadOnlyAdjustment<Earbud> earbudAdjustment)
        {
            // The earbud adjustment may be null; then the unknown-vent shortcut below is skipped.
            _earbudAdjustment = earbudAdjustment;
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
        }

        public void Apply(IAdjustment<ModelingVent> affectedAdjustment, bool isDeserializing)
        {
            var ventAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            //if vent position is unknown, we pick a vent based on audiogram depending on the earbud
            if (ventAdjustment.Position == ModelingVent.Unknown && _earbudAdjustment != null)
            {
                //cannot use if (isDeserializing) because in some cases instance hsfallback is recalled after deserialization is over
                //but those recalls have earbud unknown or off
                if (!_earbudAdjustment.Enabled || _earbudAdjustment.Position == Earbud.Unknown)
                {
                    SetVentBasedOnAudiogram(ventAdjustment);
                    return;
                }
            }

            // Outside deserialization the vent is always recalculated, even when it already has a
            // known position.
            if (!isDeserializing)
            {
                SetVentBasedOnAudiogram(ventAdjustment);
            }
        }

        /// <summary>
        /// Has no effect when the vent position map offers one position or none.
        /// </summary>
        private void SetVentBasedOnAudiogram(IAdjustment<ModelingVent> ventAdjustment)
        {
            //only need to adjust the vent if there is more than 1 possibility
            if (ventAdjustment.PositionMap.Count > 1)
            {
                var side = _fittingConfigurationFeature.Side.Position.AsEnum();
                var audiogram = _patientInformationFeature.GetAudiogramForSide(side);
                var isEnabled = ventAdjustment.Enabled;

                // The vent is enabled briefly so the position can be written, then its earlier
                // enabled state is restored.
                ventAdjustment.Enabled = true;
                ventAdjustment.Position = ModelingVent.GetDefaultVent(audiogram);
                ventAdjustment.Enabled = isEnabled;
            }
        }
    }
}
