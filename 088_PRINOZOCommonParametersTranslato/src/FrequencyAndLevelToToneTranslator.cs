using System.Collections.Generic;
using System.Globalization;

using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// Used to translate a level and a frequency parameter to a tone.
    /// </summary>
    public class FrequencyAndLevelToToneTranslator : ParameterRenamingTranslator<Tone>
    {
        /// <summary>
        /// The parameter in the instrument used for reading the frequency of the tone.
        /// </summary>
        public readonly ParameterIdentifier FrequencyParameter;

        /// <summary>
        /// The parameter in the instrument used for reading the level of the tone.
        /// </summary>
        public readonly ParameterIdentifier LevelParameter;

        /// <summary>
        /// Creates an instance of <see cref="FrequencyAndLevelToToneTranslator"/>.
        /// </summary>
        /// <param name="toneParameter">The structure frequency parameter name.</param>
        /// <param name="levelParameter">The parameter from the instrument for level.</param>
        /// <param name="frequencyParameter">The parameter from the instrument for frequency.</param>
        public FrequencyAndLevelToToneTranslator(ParameterIdentifier toneParameter, ParameterIdentifier levelParameter, ParameterIdentifier frequencyParameter)
            : base(toneParameter, new[] { levelParameter, frequencyParameter })
        {
            LevelParameter = levelParameter;
            FrequencyParameter = frequencyParameter;
        }

        /// <inheritdoc/>
        public override int? OverrideElementCount => 1;

        /// <inheritdoc/>
        public override DigitalInstrumentValues Serialize(Tone structureToSerialize, IDictionary<ParameterIdentifier, object> parameters)
        {
            // One scalar level and one scalar frequency are written; OverrideElementCount 1 means
            // no arrays are produced.
            return new DigitalInstrumentValues { [LevelParameter] = structureToSerialize.Level, [FrequencyParameter] = structureToSerialize.Frequency };
        }

        /// <inheritdoc/>
        public override Tone Deserialize(DigitalInstrumentValues variables)
        {
            // Frequency is converted to int with invariant culture, so a fractional value is
            // rounded by Convert.ToInt32 rather than cut off.
            return new Tone
            {
                Level = System.Convert.ToDouble(variables[LevelParameter], CultureInfo.InvariantCulture),
                Frequency = System.Convert.ToInt32(variables[FrequencyParameter], CultureInfo.InvariantCulture)
            };
        }
    }
}
