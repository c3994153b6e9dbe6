/*
 * Picks an earbud position from the fitted side's audiogram for a stock CIC device. The caller
 * passes the adjustment and whether a deserialization is underway, since this class takes no
 * changing adjustment or event args. A restored earbud other than Unknown is kept, while an
 * Unknown one, or any call outside deserialization, gets the audiogram default.
 */
using System.Diagnostics.Contracts;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.Rules
{
    public class EarbudPositionDependsOnAudiogramForStockCicRule
    {
        #region Private Fields
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;
        #endregion

        public EarbudPositionDependsOnAudiogramForStockCicRule(IFittingConfigurationFeature fittingConfigurationFeature,
                                                               IPatientInformationFeature patientInformationFeature)
        {
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
        }

        public void Apply(IAdjustment<Earbud> affectedAdjustment, bool isDeserializing)
        {
            var earbudAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Example: deserializing with a restored Occluded leaves it alone; deserializing with
            // Unknown, or any live call, recomputes.
            if (earbudAdjustment.Position == Earbud.Unknown)
            {
                SetEarbudBasedOnAudiogram(earbudAdjustment);
            }
            else if (!isDeserializing)
            {
                SetEarbudBasedOnAudiogram(earbudAdjustment);
            }
        }

        private void SetEarbudBasedOnAudiogram(IAdjustment<Earbud> earbudAdjustment)
        {
            Side side = _fittingConfigurationFeature.Side.Position.AsEnum();
            IAudiogram audiogramForSide = _patientInformationFeature.GetAudiogramForSide(side);

            // The enabled state is saved and restored around the change. The adjustment is enabled
            // only while the new position is set, and ends up enabled or disabled as it was
            // before.
            bool currentEarbudAdjustmentEnabledState = earbudAdjustment.Enabled;

            earbudAdjustment.Enabled = true;
            // No receiver type is passed here, unlike in the earpiece-driven earbud rule.
            Earbud position = Earbud.GetDefaultEarbudFromAudiogram(audiogramForSide, null);
            earbudAdjustment.TrySetPosition(position);
            earbudAdjustment.Enabled = currentEarbudAdjustmentEnabledState;
        }
    }
}
