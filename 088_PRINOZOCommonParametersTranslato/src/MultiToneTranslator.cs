using System.Collections.Generic;
using System.Globalization;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.Translators.ToneStructure
{
    /// <summary>
    /// A bidirectional translator between a tone's <see cref="MultiTone"/> structure and its scalar values: the tone
    /// level, the start index into the frequency table and the tone count, in the shape of
    /// <see cref="CueLevelMultiToneTranslator"/> (which reads the cue's index and count instead).
    /// </summary>
    public class MultiToneTranslator : ParameterRenamingTranslator<MultiTone>
    {
        private readonly ParameterIdentifier _levelParameter;
        private readonly ParameterIdentifier _frequencyIndexParameter;
        private readonly ParameterIdentifier _toneCountParameter;
        private readonly ParameterIdentifier _frequencyTableParameter;

        private readonly IFrequencyAndLevelParameterProvider _frequencyAndLevelParameterProvider;

        public override IEnumerable<ParameterIdentifier> AdditionalParametersNeededForTranslation =>
            new[] { _frequencyTableParameter, _frequencyIndexParameter, _toneCountParameter };

        public MultiToneTranslator(ParameterIdentifier toneParameter, ParameterIdentifier levelParameter, ParameterIdentifier frequencyIndexParameter,
            ParameterIdentifier toneCountParameter, IFrequencyAndLevelParameterProvider frequencyAndLevelParameterProvider)
            : base(toneParameter, new[] { levelParameter })
        {
            _levelParameter = levelParameter;
            _frequencyIndexParameter = frequencyIndexParameter;
            _toneCountParameter = toneCountParameter;
            _frequencyAndLevelParameterProvider = frequencyAndLevelParameterProvider
              .ThrowIfNull(nameof(frequencyAndLevelParameterProvider));
            _frequencyTableParameter = frequencyAndLevelParameterProvider.ToneFrequencyParameterIdentifier;
        }

        /// <inheritdoc/>
        public override int? OverrideElementCount => 1;

        /// <summary>
        /// Only the level is written back, as the cue level translator does: the frequency table, index and count are
        /// read here and never changed by serialization.
        /// </summary>
        public override DigitalInstrumentValues Serialize(MultiTone structureToSerialize, IDictionary<ParameterIdentifier, object> parameters)
        {
            return new DigitalInstrumentValues { [_levelParameter] = structureToSerialize.Level };
        }

        /// <summary>
        /// The tone's frequencies are the table entries from its index, as many as its count.
        /// </summary>
        public override MultiTone Deserialize(DigitalInstrumentValues variables)
        {
            variables.TryGetValue(_frequencyTableParameter, out var frequencyTableParam);
            var frequencyTable = _frequencyAndLevelParameterProvider.GetFrequencyTable(frequencyTableParam);
            var toneCount = System.Convert.ToInt32(variables[_toneCountParameter], CultureInfo.InvariantCulture);
            var toneFrequencyIndex = System.Convert.ToInt32(variables[_frequencyIndexParameter], CultureInfo.InvariantCulture);
            return new MultiTone(
                frequencyTable.GetRange(toneFrequencyIndex, toneCount),
                System.Convert.ToDouble(variables[_levelParameter], CultureInfo.InvariantCulture),
                toneFrequencyIndex);
        }
    }
}
