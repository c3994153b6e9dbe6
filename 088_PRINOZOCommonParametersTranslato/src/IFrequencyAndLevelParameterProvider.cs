/*
 * Locates tone parameters for a device family in three ways. Fixed identifiers cover frequency,
 * channel, envelope and cue tone indexes and counts. Lookups build an identifier from a context or
 * memory block name. Predicates classify a given identifier. GetContextOrMemoryBlock produces the
 * string the lookups take, so the usual path runs from identifier to context to related
 * identifier.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// Names the parameters that make up indicator tones (levels, frequency indexes, cue tones) on
    /// a device family, and reads its frequency table.
    /// </summary>
    public interface IFrequencyAndLevelParameterProvider
    {
        ParameterIdentifier ToneFrequencyParameterIdentifier { get; }

        ParameterIdentifier ToneChannelIndexParameterIdentifier { get; }

        ParameterIdentifier ToneEnvelopeIndexParameterIdentifier { get; }

        ParameterIdentifier PreCueToneIndexParameter { get; }

        ParameterIdentifier PostCueToneIndexParameter { get; }

        ParameterIdentifier PreCueToneCountParameter { get; }

        ParameterIdentifier PostCueToneCountParameter { get; }

        /// <summary>
        /// Pairs with GetContextOrMemoryBlock: its result is the argument here and in the other
        /// lookups that take a string.
        /// </summary>
        ParameterIdentifier GetFrequencyIndexParameterIdentifier(string contextOrMemoryBlock);

        /// <summary>
        /// Takes an untyped parameter value and returns its frequency table as a list of doubles.
        /// </summary>
        List<double> GetFrequencyTable(object frequencyTableParam);

        string GetContextOrMemoryBlock(ParameterIdentifier parameterIdentifier);

        bool IsCueLevelParameter(ParameterIdentifier parameterIdentifier);

        bool IsPreCueOrPostCueParameterIdentifier(ParameterIdentifier parameterIdentifier);

        bool IsToneLevelParameter(ParameterIdentifier parameterIdentifier);

        ParameterIdentifier GetPreCueEnabledParameterIdentifier(string contextOrMemoryBlock);

        ParameterIdentifier GetToneCountParameterIdentifier(string contextOrMemoryBlock);

        ParameterIdentifier GetToneParameterIdentifier(string contextOrMemoryBlock);

        ParameterIdentifier GetCueLevelParameterIdentifier(string contextOrMemoryBlock);
    }
}
