using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// A class that indicates how to locate parameters in a SSI descriptor xml.<br/>
    /// Use this instance of <see cref="IFrequencyAndLevelParameterProvider"/> in an SSI instrument. 
    /// </summary>
    public class FrequencyAndLevelParameterProviderSsi : IFrequencyAndLevelParameterProvider
    {
        /// <summary>
        /// The name of the level parameter for tone.
        /// </summary>
        public static string ToneLevelParameterSuffix = "ToneLevel";
        /// <summary>
        /// The name of the index into the frequency table for tone.
        /// </summary>
        public static string ToneIndexParameterSuffix = "ToneIndex";
        /// <summary>
        /// The name of the parameter that indicates the number of frequency tones.
        /// </summary>
        public static string ToneCountParameterSuffix = "ToneCount";
        /// <summary>
        /// The name of the level parameter for pre or post cue. 
        /// </summary>
        public static string CueLevelParameterSuffix = "CueLevel";
        /// <summary>
        /// The name of the frequency table index for a tone. 
        /// </summary>
        public static string ToneFrequencyParameterName = "ToneFrequency";
        /// <summary>
        /// The name of the channel index for a tone.
        /// </summary>
        public static string ToneChannelIndexParameterName = "ToneChannelIndex";
        /// <summary>
        /// The name of the envelope index for a tone.
        /// </summary> 
        public static string ToneEnvelopeIndexParameterName = "ToneEnvelopeIndex";
        /// <summary>
        /// The suffix of the parameter that indicates whether the PreCue should be played or not.
        /// </summary>
        public static string PreCueEnableSuffix = "PreCueEnable";

        /// <summary>
        /// The suffix for a grouped tone structure.
        /// </summary>
        public static string MultiToneParameterSuffix = "IndicatorTone";

        /// <summary>
        /// The suffix for a grouped level structure.
        /// </summary>
        public static string CueLevelToneSuffix = "CueLevelTone";

        /// <inheritdoc/>
        public ParameterIdentifier ToneFrequencyParameterIdentifier =>
            new ParameterIdentifier(ToneFrequencyParameterName);

        /// <inheritdoc/>
        public ParameterIdentifier ToneChannelIndexParameterIdentifier
            => new ParameterIdentifier(ToneChannelIndexParameterName);

        /// <inheritdoc/>
        public ParameterIdentifier ToneEnvelopeIndexParameterIdentifier
            => new ParameterIdentifier(ToneEnvelopeIndexParameterName);

        /// <summary>
        /// Together with the suffixes below, these form names such as
        /// "EEPROM_Indicator_PreCue:ToneIndex", matching the block:name scheme split by
        /// GetContextOrMemoryBlock.
        /// </summary>
        private const string PreCuePrefix = "EEPROM_Indicator_PreCue";

        /// <inheritdoc/>
        public ParameterIdentifier PreCueToneIndexParameter => 
            new ParameterIdentifier($"{PreCuePrefix}:{ToneIndexParameterSuffix}");

        /// <summary>
        /// This must stay equal to the literal prefix checked in
        /// IsPreCueOrPostCueParameterIdentifier, which repeats it with the colon.
        /// </summary>
        private const string PostCuePrefix = "EEPROM_Indicator_PostCue";
        /// <inheritdoc/>
        public ParameterIdentifier PostCueToneIndexParameter => 
            new ParameterIdentifier($"{PostCuePrefix}:{ToneIndexParameterSuffix}");

        /// <inheritdoc/>
        public ParameterIdentifier PreCueToneCountParameter => 
            new ParameterIdentifier($"{PreCuePrefix}:{ToneCountParameterSuffix}");

        /// <inheritdoc/>
        public ParameterIdentifier PostCueToneCountParameter => 
            new ParameterIdentifier($"{PostCuePrefix}:{ToneCountParameterSuffix}");

        /// <inheritdoc/>
        public ParameterIdentifier GetFrequencyIndexParameterIdentifier(string contextOrMemoryBlock)
        {
            // This name is written out literally and not from ToneIndexParameterSuffix, so
            // changing that static field would not change it.
            return new ParameterIdentifier($"{contextOrMemoryBlock}:ToneIndex");
        }

        /// <inheritdoc/>
        public List<double> GetFrequencyTable(object frequencyTableParam)
        {
            // This rule is the same as the HALCON/PICCOLO provider's: only a List of double
            // passes, and anything else, null included, throws.
            if (frequencyTableParam is List<double> list)
            {
                return list;
            }

            throw new InvalidOperationException("Invalid value for " + ToneFrequencyParameterIdentifier.ToString());
        }

        /// <inheritdoc/>
        public string GetContextOrMemoryBlock(ParameterIdentifier parameterIdentifier)
        {
            // Everything before the first colon is taken as the block, so
            // "EEPROM_Indicator_PreCue:CueLevel" gives "EEPROM_Indicator_PreCue". A name with no
            // colon is returned whole.
            return parameterIdentifier.Name.Split(':')[0];
        }

        /// <inheritdoc/>
        public bool IsCueLevelParameter(ParameterIdentifier parameterIdentifier)
        {
            // The leading colon makes only the part after the block count, so a name that merely
            // ends in the same text without a colon does not match.
            return parameterIdentifier.Name.EndsWith($":{CueLevelParameterSuffix}", StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public bool IsPreCueOrPostCueParameterIdentifier(ParameterIdentifier parameterIdentifier)
        {
            // The colon is included so that block names which only begin with these prefixes are
            // excluded.
            return parameterIdentifier.Name.StartsWith("EEPROM_Indicator_PreCue:", StringComparison.Ordinal) ||
                   parameterIdentifier.Name.StartsWith("EEPROM_Indicator_PostCue:", StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public bool IsToneLevelParameter(ParameterIdentifier parameterIdentifier)
        {
            // This is the same colon-anchored suffix test as IsCueLevelParameter, applied to tone
            // levels.
            return parameterIdentifier.Name.EndsWith($":{ToneLevelParameterSuffix}", StringComparison.Ordinal);
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetPreCueEnabledParameterIdentifier(string contextOrMemoryBlock)
        {
            // The flag lives in the same block as the level passed in, as the block:name of the
            // parameter.
            return new ParameterIdentifier($"{contextOrMemoryBlock}:{PreCueEnableSuffix}");
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetToneCountParameterIdentifier(string contextOrMemoryBlock)
        {
            return new ParameterIdentifier($"{contextOrMemoryBlock}:{ToneCountParameterSuffix}");
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetToneParameterIdentifier(string contextOrMemoryBlock)
        {
            return new ParameterIdentifier($"{contextOrMemoryBlock}:" + MultiToneParameterSuffix);
        }

        /// <inheritdoc/>
        public ParameterIdentifier GetCueLevelParameterIdentifier(string contextOrMemoryBlock)
        {
            return new ParameterIdentifier($"{contextOrMemoryBlock}:{CueLevelToneSuffix}");
        }
    }
}
