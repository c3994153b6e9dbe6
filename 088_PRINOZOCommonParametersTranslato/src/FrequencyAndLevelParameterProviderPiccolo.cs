/*
 * Supplies the parameter identifiers that CueLevelMultiToneTranslator uses when tone and cue
 * parameters share a context named "Indicator" and differ only by name. The name strings come from
 * the public static fields of FrequencyAndLevelParameterProviderSsi and are read on every access.
 * Each property builds a new identifier each time it is read. The translator's constructor calls
 * GetContextOrMemoryBlock and then GetPreCueEnabledParameterIdentifier. Its Deserialize uses the
 * pre-cue and post-cue count and index properties, together with GetFrequencyTable.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// A class that indicates how to locate parameters in a HALCON descriptor xml.<br/>
    /// Use this instance of <see cref="IFrequencyAndLevelParameterProvider"/> in a HALCON/PICCOLO instrument. 
    /// </summary>
    public class FrequencyAndLevelParameterProviderPiccolo : IFrequencyAndLevelParameterProvider
    {
        /// <inheritdoc/>
        public ParameterIdentifier ToneFrequencyParameterIdentifier =>
            new ParameterIdentifier(IndicatorContext, FrequencyAndLevelParameterProviderSsi.ToneFrequencyParameterName);

        /// <inheritdoc/>
        public ParameterIdentifier ToneChannelIndexParameterIdentifier
            => new ParameterIdentifier(IndicatorContext, FrequencyAndLevelParameterProviderSsi.ToneChannelIndexParameterName);

        /// <inheritdoc/>
        public ParameterIdentifier ToneEnvelopeIndexParameterIdentifier
            => new ParameterIdentifier(IndicatorContext, FrequencyAndLevelParameterProviderSsi.ToneEnvelopeIndexParameterName);

        /// <inheritdoc/>
        public ParameterIdentifier PreCueToneIndexParameter => new ParameterIdentifier(IndicatorContext, PreCuePrefix + FrequencyAndLevelParameterProviderSsi.ToneIndexParameterSuffix);

        /// <inheritdoc/>
        public ParameterIdentifier PostCueToneIndexParameter => new ParameterIdentifier(IndicatorContext, PostCuePrefix + FrequencyAndLevelParameterProviderSsi.ToneIndexParameterSuffix);

        /// <inheritdoc/>
        public ParameterIdentifier PreCueToneCountParameter => new ParameterIdentifier(IndicatorContext, PreCuePrefix + FrequencyAndLevelParameterProviderSsi.ToneCountParameterSuffix);

        /// <inheritdoc/>
        public ParameterIdentifier PostCueToneCountParameter => new ParameterIdentifier(IndicatorContext, PostCuePrefix + FrequencyAndLevelParameterProviderSsi.ToneCountParameterSuffix);

        /// <summary>
        /// This is the context for every fixed identifier below. IsCueLevelParameter and
        /// IsToneLevelParameter also test it as an ordinal prefix, so a context such as
        /// "IndicatorA" matches too.
        /// </summary>
        const string IndicatorContext = "Indicator";
        /// <summary>
        /// The prefixes are joined to the suffix with no separator, inside the Indicator context.
        /// For example, PreCuePrefix plus "ToneIndex" gives the name "PreCueToneIndex".
        /// </summary>
        const string PreCuePrefix = "PreCue";
        const string PostCuePrefix = "PostCue";

        /// <inheritdoc/>
        public ParameterIdentifier GetFrequencyIndexParameterIdentifier(string contextOrMemoryBlock)
        {
            // The memory block goes in the Context and the Name is just "ToneIndex". For example,
            // block "X" gives ("X", "ToneIndex").
            return new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.ToneIndexParameterSuffix);
        }

        /// <inheritdoc/>
        public List<double> GetFrequencyTable(object frequencyTableParam)
        {
            // Any value that is not a List<double>, including null, falls through to the
            // exception.
            if (frequencyTableParam is List<double> list)
            {
                // The caller's own list instance is returned. CueLevelMultiToneTranslator takes a
                // GetRange copy of it, so that caller does not change the table.
                return list;
            }

            throw new InvalidOperationException("Invalid value for " + ToneFrequencyParameterIdentifier.ToString());
        }

        /// <inheritdoc/>
        public string GetContextOrMemoryBlock(ParameterIdentifier parameterIdentifier)
        {
            // Here the memory block is the identifier's Context. A level parameter in context
            // "Indicator" therefore yields "Indicator".
            return parameterIdentifier.Context;
        }

        /// <inheritdoc/>
        public bool IsCueLevelParameter(ParameterIdentifier parameterIdentifier)
        {
            // The null check must come before StartsWith. The name must equal "CueLevel" exactly,
            // so ("Indicator", "CueLevel") passes and ("Indicator", "CueLevelTone") does not.
            return parameterIdentifier.Context != null &&
                   parameterIdentifier.Context.StartsWith(IndicatorContext, StringComparison.Ordinal) &&
                   parameterIdentifier.Name.Equals(FrequencyAndLevelParameterProviderSsi.CueLevelParameterSuffix, StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public bool IsPreCueOrPostCueParameterIdentifier(ParameterIdentifier parameterIdentifier)
        {
            // Only the name is tested and the context is ignored. Any name starting with "PreCue"
            // passes, so "PreCueToneCount" and also "PreCueEnable" return true.
            return parameterIdentifier.Name.StartsWith(PreCuePrefix, StringComparison.Ordinal) ||
                   parameterIdentifier.Name.StartsWith(PostCuePrefix, StringComparison.Ordinal);
        }
      
        /// <inheritdoc/> 
        public bool IsToneLevelParameter(ParameterIdentifier parameterIdentifier)
        {
            // The rules are the same as in IsCueLevelParameter, but the name must equal
            // "ToneLevel" exactly.
            return parameterIdentifier.Context != null &&
                   parameterIdentifier.Context.StartsWith(IndicatorContext, StringComparison.Ordinal) &&
                   parameterIdentifier.Name.Equals(FrequencyAndLevelParameterProviderSsi.ToneLevelParameterSuffix, StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetPreCueEnabledParameterIdentifier(string contextOrMemoryBlock)
        {
            // CueLevelMultiToneTranslator passes the level parameter's context here. It reads this
            // value as a boolean to choose between the pre-cue and post-cue count and index.
            return new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.PreCueEnableSuffix);
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetToneCountParameterIdentifier(string contextOrMemoryBlock)
        {
            // This gives a bare "ToneCount" in the given block, which is a different identifier
            // from "PreCueToneCount" in the Indicator context.
            return new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.ToneCountParameterSuffix);
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetToneParameterIdentifier(string contextOrMemoryBlock)
        {
            return new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.MultiToneParameterSuffix);
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetCueLevelParameterIdentifier(string contextOrMemoryBlock)
        {
            // The name here is "CueLevelTone". IsCueLevelParameter requires exactly "CueLevel", so
            // it returns false for this identifier.
            return new ParameterIdentifier(contextOrMemoryBlock, FrequencyAndLevelParameterProviderSsi.CueLevelToneSuffix);
        }
    }
}
