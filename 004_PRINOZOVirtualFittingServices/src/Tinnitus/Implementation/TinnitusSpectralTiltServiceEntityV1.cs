/*
 * Holds the first persisted version of the spectral tilt service state: the stimulus targets per
 * preset, mapped for XML, JSON and protobuf serialization.
 */
namespace PRINOZO.VirtualFitting.Services.Tinnitus.Implementation
{
    using Common.Serialization;
    using System.Collections.Generic;
    using YAXLib;
    using YAXLib.Attributes;
    using YAXLib.Enums;
    using Newtonsoft.Json;
    using ProtoBuf;

    [SerializableEntityVersion(1)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    [JsonObject(MemberSerialization.OptOut)]
    [ProtoContract()]
    public class TinnitusSpectralTiltServiceEntityV1
    {
        /// <summary>
        /// Protobuf field number 1 must stay unchanged for stored data to remain readable.
        /// </summary>
        [ProtoMember(1)]
        [YAXDictionary(EachPairName = "StimulusTarget", KeyName = "PresetIndex", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Content)]
        public Dictionary<int, IList<double>> StimulusTargetPerPreset { get; set; }
    }
}
