/*
 * Gathers what a preset move needs: the serialized parameter values plus indicator, AEC and
 * directionality data captured from feature presets when the object is built. The serialized
 * values passed in then have the parameters listed for filtering removed.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
    internal class PresetMovementData
    {
        /// <summary>
        /// Built from the source indicators preset and later applied to a destination through
        /// UpdateDestination.
        /// </summary>
        public IndicatorMovementData IndicatorMovementData { get; }
        public AecMovementData AecMovementData { get; }
        public DirectionalityData DirectionalityData { get; }
        public ReadOnlyModeledInstrumentValues SerializationValues { get; }

        public PresetMovementData(ReadOnlyModeledInstrumentValues serializationValues,
            IIndicatorsFeaturePreset sourceIndicatorsFeaturePreset,
            IAdvancedEnvironmentClassificationFeaturePreset aecFeaturePreset,
            IDirectionalityFeaturePreset sourceDirectionalityFeaturePreset,
            IEnumerable<ParameterIdentifier> parametersToFilterOut)
        {
            SerializationValues = serializationValues;
            IndicatorMovementData = new IndicatorMovementData(sourceIndicatorsFeaturePreset);
            AecMovementData = new AecMovementData(aecFeaturePreset);
            DirectionalityData = new DirectionalityData(sourceDirectionalityFeaturePreset);

            FilterOutParameters(serializationValues, parametersToFilterOut);
        }

        private static void FilterOutParameters(ReadOnlyModeledInstrumentValues serializationValues,
            IEnumerable<ParameterIdentifier> parametersToFilterOut)
        {
            // A null filter list leaves the values untouched. Otherwise each listed identifier is
            // passed to Remove on serializationValues, one at a time.
            if (parametersToFilterOut == null)
                return;

            foreach (var parameter in parametersToFilterOut)
                serializationValues.Remove(parameter);
        }
    }
}
