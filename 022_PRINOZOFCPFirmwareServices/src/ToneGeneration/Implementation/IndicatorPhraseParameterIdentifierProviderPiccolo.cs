/*
 * Supplies the parameter identifiers for indicator phrase data on Piccolo firmware. Each
 * identifier names the Indicator context as well as the parameter, and memory environments come
 * from the manufacturer data area definitions.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class IndicatorPhraseParameterIdentifierProviderPiccolo : IIndicatorPhraseParameterIdentifierProvider
    {
        /// <summary>
        /// Reading this property always throws NotSupportedException, so callers must not ask this
        /// variant for compressed voice data.
        /// </summary>
        public ParameterIdentifier VoiceDataParameterIdentifier => throw new NotSupportedException("Piccolo does not support EEPROM_VoiceIndicatorCompressedData parameter.");

        public ParameterIdentifier GetMemoryEnvironmentParameterIdentifier(int presetIndex)
        {
            // The preset index becomes the identifier's index and selects one memory environment.
            return new ParameterIdentifier(Mda.MemoryEnvironments.Context, Mda.MemoryEnvironments.Name, presetIndex);
        }

        public ParameterIdentifier IndicatorAddressParameterIdentifier { get; } = new("Indicator", "IndicatorStartOffset");

        public ParameterIdentifier IndicatorLengthParameterIdentifier { get; } = new("Indicator", "IndicatorLength");

        public ParameterIdentifier IndicatorIdParameterIdentifier { get; } = new("Indicator", "IndicatorId");

        public ParameterIdentifier SpeechSetParameterIdentifier { get; } = new("Indicator", "SpeechSetIdentifier");
    }
}
