using System.Collections.Generic;
using System.Globalization;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// A bidirectional translator between a <see cref="MultiTone"/> structure and individual scalar values.<br/>
    /// This class is meant to be subclassed and provides basic, common functionality. Subclasses need only provide
    /// an instance of <see cref="IFrequencyAndLevelParameterProvider"/> to the constructor and all other functionality
    /// is encapsulated. 
    /// </summary>
    public class CueLevelMultiToneTranslator : ParameterRenamingTranslator<MultiTone>
    {
        /// <summary>
        /// Only the level parameter is passed to the base as a renamed parameter; the other values
        /// read in Deserialize are requested through AdditionalParametersNeededForTranslation.
        /// </summary>
        private readonly ParameterIdentifier _levelParameter;
        private readonly ParameterIdentifier _preCueEnabledParameter;
        private readonly ParameterIdentifier _frequencyTableParameter;

        private readonly IFrequencyAndLevelParameterProvider _frequencyAndLevelParameterProvider;

        /// <summary>
        /// Both the pre-cue and post-cue index and count are always requested, because which pair
        /// is used is only known once the pre-cue enable flag has been read.
        /// </summary>
        public override IEnumerable<ParameterIdentifier> AdditionalParametersNeededForTranslation =>
            new[]
            {
                _frequencyTableParameter,
                _frequencyAndLevelParameterProvider.PreCueToneIndexParameter,
                _frequencyAndLevelParameterProvider.PreCueToneCountParameter,
                _frequencyAndLevelParameterProvider.PostCueToneIndexParameter,
                _frequencyAndLevelParameterProvider.PostCueToneCountParameter,
                _preCueEnabledParameter,
            };

        /// <summary>
        /// Creates an instance of <see cref="CueLevelMultiToneTranslator"/>.<br/>
        /// </summary>
        /// <param name="toneParameter">The parameter name for the multi-tone structure it translates.</param>
        /// <param name="levelParameter">The level parameter that this translator is associated with.
        /// This parameter must get passed to the translator when translating this object to instrument values.</param>
        /// <param name="frequencyAndLevelParameterProvider">
        /// An instance of an <see cref="IFrequencyAndLevelParameterProvider"/> that allows
        /// this translator to know what other parameters are needed for translation.
        /// </param>
        public CueLevelMultiToneTranslator(ParameterIdentifier toneParameter, ParameterIdentifier levelParameter, IFrequencyAndLevelParameterProvider frequencyAndLevelParameterProvider)
            : base(toneParameter, new[] { levelParameter })
        {
            _levelParameter = levelParameter;
            _frequencyAndLevelParameterProvider = frequencyAndLevelParameterProvider
              .ThrowIfNull(nameof(frequencyAndLevelParameterProvider));
            // The enable flag is looked up in the same context or memory block as the level
            // parameter, so a translator built for one block never reads another block's flag.
            var contextOrMemoryBlock = frequencyAndLevelParameterProvider.GetContextOrMemoryBlock(levelParameter);
            _preCueEnabledParameter = frequencyAndLevelParameterProvider.GetPreCueEnabledParameterIdentifier(contextOrMemoryBlock);
            _frequencyTableParameter = frequencyAndLevelParameterProvider.ToneFrequencyParameterIdentifier;
        }

        /// <inheritdoc/>
        /// <remarks>
        /// Because the level of a multi-tone is a scalar value, no arrays are made and only one element is required.
        /// </remarks>
        public override int? OverrideElementCount => 1;

        /// <summary>
        /// Serializes a <see cref="MultiTone"/> to scalar instrument values.
        /// </summary>
        /// <param name="structureToSerialize">The structure to serialize.</param>
        /// <param name="parameters">The parameters, and their index, that this structure represents.</param>
        /// <returns>A list of instrument values with corresponding parameter names.</returns>
        public override DigitalInstrumentValues Serialize(MultiTone structureToSerialize, IDictionary<ParameterIdentifier, object> parameters)
        {
            // Only the level is written back; the frequency table, tone index and tone count are
            // read-only here and are never changed by serialization.
            return new DigitalInstrumentValues { [_levelParameter] = structureToSerialize.Level };
        }

        /// <summary>
        /// Deserializes instrument values to a <see cref="MultiTone"/>.
        /// </summary>
        /// <param name="variables">The variables to deserialize.</param>
        /// <returns>A <see cref="MultiTone" />.</returns>
        public override MultiTone Deserialize(DigitalInstrumentValues variables)
        {
            // A missing table value leaves the out value null, which GetFrequencyTable rejects
            // with an InvalidOperationException instead of a key lookup failure.
            variables.TryGetValue(_frequencyTableParameter, out var frequencyTableParam);
            var frequencyTable = _frequencyAndLevelParameterProvider.GetFrequencyTable(frequencyTableParam);
            // The enable flag decides which cue's tones are returned: true selects the pre-cue
            // index and count, false the post-cue ones.
            var preCueEnabled = System.Convert.ToBoolean(variables[_preCueEnabledParameter], CultureInfo.InvariantCulture);
            ParameterIdentifier toneCountParameter;
            ParameterIdentifier toneFrequencyIndexParameter;
            if (preCueEnabled)
            {
                toneCountParameter = _frequencyAndLevelParameterProvider.PreCueToneCountParameter;
                toneFrequencyIndexParameter = _frequencyAndLevelParameterProvider.PreCueToneIndexParameter;
            }
            else
            {
                toneCountParameter = _frequencyAndLevelParameterProvider.PostCueToneCountParameter;
                toneFrequencyIndexParameter = _frequencyAndLevelParameterProvider.PostCueToneIndexParameter;
            }

            // Index and count must describe a range inside the table; for example, index 3 and
            // count 2 on a 10-entry table give entries 3 and 4, while a range past the end makes
            // GetRange throw.
            var toneCount = System.Convert.ToInt32(variables[toneCountParameter], CultureInfo.InvariantCulture);
            var toneFrequencyIndex = System.Convert.ToInt32(variables[toneFrequencyIndexParameter], CultureInfo.InvariantCulture);
            // The start index is kept on the result alongside the frequencies taken from the
            // table.
            return new MultiTone(
                frequencyTable.GetRange(toneFrequencyIndex, toneCount),
                System.Convert.ToDouble(variables[_levelParameter], CultureInfo.InvariantCulture),
                toneFrequencyIndex);
        }
    }
}
