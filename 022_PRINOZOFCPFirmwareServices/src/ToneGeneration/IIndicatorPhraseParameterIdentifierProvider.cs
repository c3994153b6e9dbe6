/*
 * Supplies the parameter identifiers used for indicator phrases: one memory environment identifier
 * per preset index, and fixed identifiers for indicator address, length, voice data, indicator ID
 * and speech set.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public interface IIndicatorPhraseParameterIdentifierProvider
    {
        ParameterIdentifier GetMemoryEnvironmentParameterIdentifier(int presetIndex);
        ParameterIdentifier IndicatorAddressParameterIdentifier { get; }
        ParameterIdentifier IndicatorLengthParameterIdentifier { get; }
        ParameterIdentifier VoiceDataParameterIdentifier { get; }
        ParameterIdentifier IndicatorIdParameterIdentifier { get; }
        ParameterIdentifier SpeechSetParameterIdentifier { get; }
    }
}
