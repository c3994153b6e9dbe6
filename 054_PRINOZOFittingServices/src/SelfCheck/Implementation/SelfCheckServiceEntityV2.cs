using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    /// <summary>
    /// Abstract version by generic type of ISelfCheckDiagnosticResult to allow shared use of IsBaselineAttempted and IsBaselineCaptured, but allow for variations of ISelfCheckDiagnosticResult.
    /// </summary>
    [SerializableEntityVersion(2)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptOut)]
    [ProtoContract]
    public class SelfCheckServiceEntityV2<TSelfCheckDiagnosticResult> : ISelfCheckServiceEntity<TSelfCheckDiagnosticResult> where TSelfCheckDiagnosticResult : class, ISelfCheckDiagnosticResult, new()
    {
        /// <summary>
        /// Numbers match V1 so both versions share the same field layout.
        /// </summary>
        [ProtoMember(1)]
        public bool IsBaselineAttempted { get; set; }
        [ProtoMember(2)]
        public bool IsBaselineCaptured { get; set; }
        [ProtoMember(3)]
        public bool BaselineFailReason { get; set; }
        [ProtoMember(4)]
        public TSelfCheckDiagnosticResult SelfCheckDiagnosticResult { get; set; }
    }
}
