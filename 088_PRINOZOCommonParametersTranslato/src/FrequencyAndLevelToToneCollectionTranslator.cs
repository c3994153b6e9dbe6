using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// Used to translate a level array parameter and a frequency array parameter to a collection of tones.
    /// </summary>
    public class FrequencyAndLevelToToneCollectionTranslator : ParameterRenamingTranslator<IEnumerable<Tone>>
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
        /// Initializes a new instance of the <see cref="FrequencyAndLevelToToneCollectionTranslator" /> class.
        /// </summary>
        /// <param name="toneParameter">The parameter identifier for the tone on the Structure.</param>
        /// <param name="levelParameter">
        /// The parameter identifier for the level array on the instrument.
        /// </param>
        /// <param name="frequencyParameter">
        /// The parameter identifier for the frequency array on the instrument.
        /// </param>
        /// <param name="elementCount">The element count of the arrays on the instrument.</param>
        public FrequencyAndLevelToToneCollectionTranslator(ParameterIdentifier toneParameter, ParameterIdentifier levelParameter, ParameterIdentifier frequencyParameter, int elementCount)
            :
        base(toneParameter, new[] { levelParameter, frequencyParameter })
        {
            LevelParameter = levelParameter;
            OverrideElementCount = elementCount;
            FrequencyParameter = frequencyParameter;
        }

        /// <summary>
        /// Gets the count of elements required in list for parameters.
        /// </summary>
        /// <remarks>
        /// This returns the element count given at construction.
        /// </remarks>
        public override int? OverrideElementCount { get; }

        /// <summary>
        /// Serializes the tone to instrument values for use with digital instruments.
        /// </summary>
        /// <param name="structureToSerialize">The tone to process.</param>
        /// <param name="parameters">The parameters, and their index, that this structure represents.</param>
        /// <returns>A collection of instrument values with serialized data from the structure.</returns>
        public override DigitalInstrumentValues Serialize(IEnumerable<Tone> structureToSerialize, IDictionary<ParameterIdentifier, object> parameters)
        {
            // The tones are turned into an array once, so the level and frequency arrays always
            // have the same length and order.
            var toneAsArray = structureToSerialize.AsArray();
            var levelArray = new double[toneAsArray.Length];
            var frequencyArray = new int[toneAsArray.Length];
            var i = 0;
            foreach (var tone in toneAsArray)
            {
                levelArray[i] = tone.Level;
                frequencyArray[i] = tone.Frequency;
                i++;
            }

            // Levels are written as double arrays and frequencies as int arrays; index i in both
            // arrays belongs to the same tone.
            return new DigitalInstrumentValues { [LevelParameter] = levelArray, [FrequencyParameter] = frequencyArray };
        }

        /// <summary>
        /// Deserializes tone from instrument values.
        /// </summary>
        /// <param name="variables">Instrument values for processing.</param>
        /// <returns>A tone collection representing the serialized data.</returns>
        public override IEnumerable<Tone> Deserialize(DigitalInstrumentValues variables)
        {
            var toneValues = new List<Tone>();
            // Levels must arrive as a List of double, while frequencies may be any IList whose
            // items convert to int.
            var levelParamList = variables[LevelParameter] as List<double>;
            var frequencyParamList = variables[FrequencyParameter] as IList;
            // The level list sets the count, so a frequency list shorter than the level list
            // throws on indexing.
            for (var i = 0; i < levelParamList.Count; i++)
            {
                toneValues.Add(new Tone
                {
                    Level = levelParamList[i],
                    Frequency = System.Convert.ToInt32(frequencyParamList[i], CultureInfo.InvariantCulture)
                });
            }
            return toneValues;
        }
    }
}
