/*
 * Holds a self-check diagnostic result whose grades are stored as grade names rather than numbers,
 * while still exposing integer percentages through the SelfCheckGradeExtensions conversions. Each
 * setter maps a percent to a grade and stores the grade's name. Each getter parses the name back
 * and maps it to 0, 50, 100 or -1. The parameter associations here take SelfCheck as their first
 * argument.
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
    public class SelfCheckDiagnosticResultEntityV2 : ISelfCheckDiagnosticResult
    {
        [ProtoMember(1)]
        [ParameterAssociation("SelfCheck", "SelfCheckAudioPathSuccessStatus")]
        public bool IsDiagnosticSuccessful { get; set; }

        [ProtoMember(2)]
        [ParameterAssociation("SelfCheck", "SelfCheckHeartRateSensorAttemptedStatus")]
        public bool HeartRateSensorStatusAttempted { get; set; }

        [ProtoMember(3)]
        [ParameterAssociation("SelfCheck","SelfCheckHeartRateSensorSuccessStatus")]
        public bool IsHeartRateSensorSuccess { get; set; }

        /// <summary>
        /// Not serialized. It is true only when the sensor check was both attempted and successful.
        /// </summary>
        public bool IsHeartRateSensorGood => HeartRateSensorStatusAttempted && IsHeartRateSensorSuccess;

        [ProtoMember(4)]
        [ParameterAssociation("SelfCheck", "SelfCheckEepromSuccessStatus")]
        public bool IsCircuitGood { get; set; }

        [ProtoMember(5)]
        [ParameterAssociation("SelfCheck", "SelfCheckReceiverGrade")]
        private string _receiverGrade;

        public int ReceiverPercentGood
        {
            // The round trip loses detail: setting 60 stores "Okay" and reads back 50, and setting
            // 150 or -5 stores "Unknown" and reads -1. A null or unparseable field also reads -1.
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
        [ParameterAssociation("SelfCheck", "SelfCheckMobileAppDiagnosticAttemptCount")]
        public int NumberOfUserRuns { get; set; }

        /// <summary>
        /// Unlike the other stored values, this is neither tagged for protobuf nor linked to a
        /// parameter.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }
    }
}
