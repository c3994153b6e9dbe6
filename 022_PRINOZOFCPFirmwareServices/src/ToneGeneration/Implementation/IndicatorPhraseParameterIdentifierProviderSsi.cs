/*
 * Supplies the indicator phrase parameter identifiers for SSI firmware, giving each identifier
 * only a parameter name, whereas the Piccolo provider also gives the Indicator context.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class IndicatorPhraseParameterIdentifierProviderSsi : IIndicatorPhraseParameterIdentifierProvider
    {
        public ParameterIdentifier GetMemoryEnvironmentParameterIdentifier(int presetIndex)
        {
            // The preset index selects one element of MDA_MemoryEnvironment.
            return new ParameterIdentifier("MDA_MemoryEnvironment", presetIndex);
        }

        public ParameterIdentifier IndicatorAddressParameterIdentifier { get; } = new("IndicatorAddressByteOffset");

        public ParameterIdentifier IndicatorLengthParameterIdentifier { get; } = new("IndicatorLength");

        /// <summary>
        /// Unlike the Piccolo provider, this variant names a real compressed voice data parameter.
        /// </summary>
        public ParameterIdentifier VoiceDataParameterIdentifier { get; } = new("EEPROM_VoiceIndicatorCompressedData");

        public ParameterIdentifier IndicatorIdParameterIdentifier { get; } = new("IndicatorID");

        public ParameterIdentifier SpeechSetParameterIdentifier { get; } = new("SpeechSetIdentifier");
    }
}
