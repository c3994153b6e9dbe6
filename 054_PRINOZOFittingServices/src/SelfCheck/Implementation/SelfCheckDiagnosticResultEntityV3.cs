/*
 * Holds a self-check diagnostic result with the same string-backed grades and percent conversions
 * as the previous version. It adds the timestamp as protobuf tag 9, bound to a SelfCheckTimeStamp
 * parameter. The circuit flag and the attempt count are bound to parameter names that differ from
 * both earlier versions.
 */
using System;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    [SerializableEntityVersion(2)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptOut)]
    [ProtoContract]
    public class SelfCheckDiagnosticResultEntityV3 : ISelfCheckDiagnosticResult
    {
        [ProtoMember(1)]
        [ParameterAssociation("SelfCheck", "SelfCheckAudioPathSuccessStatus")]
        public bool IsDiagnosticSuccessful { get; set; }

        [ProtoMember(2)]
        [ParameterAssociation("SelfCheck", "SelfCheckHeartRateSensorAttemptedStatus")]
        public bool HeartRateSensorStatusAttempted { get; set; }

        [ProtoMember(3)]
        [ParameterAssociation("SelfCheck", "SelfCheckHeartRateSensorSuccessStatus")]
        public bool IsHeartRateSensorSuccess { get; set; }

        /// <summary>
        /// Computed from the two sensor flags and not serialized. A successful result that was
        /// never marked attempted reads false.
        /// </summary>
        public bool IsHeartRateSensorGood => HeartRateSensorStatusAttempted && IsHeartRateSensorSuccess;

        [ProtoMember(4)]
        [ParameterAssociation("SelfCheck", "SelfCheckCircuitSuccessStatus")]
        public bool IsCircuitGood { get; set; }

        [ProtoMember(5)]
        [ParameterAssociation("SelfCheck", "SelfCheckReceiverGrade")]
        private string _receiverGrade;

        public int ReceiverPercentGood
        {
            // Setting 80 stores "Good" and reads back 100. Both 25 and 75 store "Okay" and read
            // 50, because FromPercent treats that range as inclusive at both ends.
            get { return _receiverGrade.ToSelfCheckGrade().ToPercent(); }
            set { _receiverGrade = value.FromPercent().ToString(); }
        }

        [ProtoMember(6)]
        [ParameterAssociation("SelfCheck", "SelfCheckFrontMicGrade")]
        private string _frontMicGrade;

        public int FrontMicrophonePercentGood
        {
            get { return _frontMicGrade.ToSelfCheckGrade().ToPercent(); }
            set { _frontMicGrade = value.FromPercent().ToString(); }
        }

        [ProtoMember(7)]
        [ParameterAssociation("SelfCheck", "SelfCheckRearMicGrade")]
        private string _rearMicGrade;

        public int RearMicrophonePercentGood
        {
            get { return _rearMicGrade.ToSelfCheckGrade().ToPercent(); }
            set { _rearMicGrade = value.FromPercent().ToString(); }
        }

        [ProtoMember(8)]
        [ParameterAssociation("SelfCheck", "SelfCheckDiagnosticAttemptCount")]
        public int NumberOfUserRuns { get; set; }

        /// <summary>
        /// Tag 9 is the next number after the run counter. Reusing any of tags 1 to 8 would make
        /// existing payloads decode into the wrong member.
        /// </summary>
        [ProtoMember(9)]
        [ParameterAssociation("SelfCheck", "SelfCheckTimeStamp")]
        public DateTimeOffset Timestamp { get; set; }
    }
}
