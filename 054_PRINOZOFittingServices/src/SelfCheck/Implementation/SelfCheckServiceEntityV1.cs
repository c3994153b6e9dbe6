/*
 * Version 1 persisted shape of the self-check service state, tied to
 * SelfCheckDiagnosticResultEntityV1 and marked for YAXLib, Json.NET and protobuf-net
 * serialization.
 */
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    /// <summary>
    /// Initial version
    /// </summary>
    [SerializableEntityVersion(1)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptOut)]
    [ProtoContract]
    public class SelfCheckServiceEntityV1 : ISelfCheckServiceEntity<SelfCheckDiagnosticResultEntityV1>
    {
        /// <summary>
        /// Protobuf field numbers identify the members in stored data, so they must stay stable
        /// even if members are renamed or reordered.
        /// </summary>
        [ProtoMember(1)]
        public bool IsBaselineAttempted { get; set; }
        [ProtoMember(2)]
        public bool IsBaselineCaptured { get; set; }
        [ProtoMember(3)]
        public bool BaselineFailReason { get; set; }
        [ProtoMember(4)]
        public SelfCheckDiagnosticResultEntityV1 SelfCheckDiagnosticResult { get; set; }
    }
}
