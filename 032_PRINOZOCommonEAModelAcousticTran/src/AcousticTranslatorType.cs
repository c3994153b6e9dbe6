/*
 * Lists the translator kinds that an AcousticParamNameDefinition can name. The generator looks
 * each value up in IAcousticEnumToTranslatorTypeMap.EnumToTypeMap to find the translator class. A
 * value with no entry there makes translator creation throw InvalidOperationException.
 */
namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// An enum representing the various <see cref="AcousticParameterTranslator">AcousticParameterTranslators</see>.
    /// </summary>
    /// <seealso cref="AcousticParameterTranslator"/>
    public enum AcousticTranslatorType
    {
        /// <summary>
        /// Implicit value 0 is the enum's default, so a definition built with the parameterless
        /// constructor reports this kind.
        /// </summary>
        CompressionThresholdTranslator,

        AssumedFrequencyCompressionThresholdTranslator,

        AssumedFrequencyCompressionThresholdTranslatorForInts,

        DiagnosisTranslator,

        DTMFTranslator,

        EnvironmentalDetectionTranslator,

        GainTranslator,

        NoiseGenTranslator,

        NoiseManagerTranslator,

        OCLTranslator,

        RawGainTranslator,

        SequenceTranslator,

        ToneSequenceFactory,

        ToneLevelCollectionTranslator,

        ToneLevelTranslator,

        SpeechLevelTranslator,

        SpeechLevelCollectionTranslator,

        IndexedToneLevelTranslator,

        MultiToneLevelTranslator,

        AssumedFrequencyCompressionThresholdTranslatorForManyInts,

		AssumedFrequencyCompressionThresholdTranslatorForManyDoubles


    }
}
