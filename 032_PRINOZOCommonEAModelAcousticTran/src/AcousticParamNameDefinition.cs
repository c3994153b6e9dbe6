using PRINOZO.Common.ComponentFramework.Data;
using JetBrains.Annotations;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    /// <summary>
    /// This class defines the information that is needed to create an AcousticValuePair based on a parameter ID.
    /// It specifically indicates which translator to use, and which top-level anchoring property is appropriate.
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    [YAXSerializableType(Options = YAXSerializationOptions.DontSerializeNullObjects)]
    public record AcousticParamNameDefinition
    {
        /// <summary>
        /// Required by XML Serializer
        /// </summary>
        public AcousticParamNameDefinition()
        {
        }

        /// <summary>
        /// Creates an instance of AcousticParamNameDefinition
        /// </summary>
        /// <param name="parameterName">The unique name of the parameter.</param>
        /// <param name="acousticTranslatorType">The type of AcousticTranslator that should be used to convert this parameter between digital and acoustic</param>
        /// <param name="anchoredAcousticProperty">The ANCHORED property that should be used with the acoustic Translator to convert this parameter between digital and acoustic.</param>
        public AcousticParamNameDefinition([NotNull] string parameterName, AcousticTranslatorType acousticTranslatorType, AnchoredAcousticProperty anchoredAcousticProperty)
        {
            // The null check is left to callers; a null name would later fail as a dictionary key
            // lookup in the generator.
            ParameterName = parameterName;
            // The generator uses this value to pick the concrete translator class from
            // IAcousticEnumToTranslatorTypeMap.
            AcousticTranslatorType = acousticTranslatorType;
            // The generator uses Acoustic here to build pairs from the acoustic value; any other
            // value builds them from the digital value.
            AnchoredAcousticProperty = anchoredAcousticProperty;
        }

        /// <summary>
        /// The unique name of the parameter.
        /// </summary>
        [ProtoMember(1)]
        [JsonProperty]
        [YAXAttributeForClass]
        [NotNull]
        public string ParameterName { get; private init; }

        /// <summary>
        /// The type of AcousticTranslator that should be used to convert this parameter between digital and acoustic
        /// </summary>
        [ProtoMember(2)]
        [JsonProperty]
        [YAXAttributeForClass]
        public AcousticTranslatorType AcousticTranslatorType { get; private init; }

        /// <summary>
        /// The ANCHORED property that should be used with the acoustic Translator to convert this parameter between digital and acoustic.
        /// </summary>
        [ProtoMember(3)]
        [JsonProperty]
        [YAXAttributeForClass]
        public AnchoredAcousticProperty AnchoredAcousticProperty { get; private init; }
    }
}
