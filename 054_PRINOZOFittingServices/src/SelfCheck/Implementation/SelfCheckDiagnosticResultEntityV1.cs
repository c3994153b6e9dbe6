/*
 * Holds one self-check diagnostic result in its first serialized form. Each flag and grade is tied
 * to a device parameter name through ParameterAssociation and to a fixed protobuf tag. Grades live
 * in private double fields and are exposed as rounded integer percentages.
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
    [SerializableEntityVersion(1)]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptOut)]
    [ProtoContract]
    public class SelfCheckDiagnosticResultEntityV1 : ISelfCheckDiagnosticResult
    {
        [ProtoMember(1)]
        [ParameterAssociation("SelfCheckDiagnosticSuccessStatus")]
        public bool IsDiagnosticSuccessful { get; set; }

        [ProtoMember(2)]
        [ParameterAssociation("SelfCheckHeartRateSensorAttemptedStatus")]
        public bool HeartRateSensorStatusAttempted { get; set; }

        [ProtoMember(3)]
        [ParameterAssociation("SelfCheckHeartRateSensorSuccessStatus")]
        public bool IsHeartRateSensorSuccess { get; set; }

        /// <summary>
        /// Derived and not serialized. It is true only when the sensor check was both attempted and
        /// successful, so a success flag without the attempted flag reads false.
        /// </summary>
        public bool IsHeartRateSensorGood => HeartRateSensorStatusAttempted && IsHeartRateSensorSuccess;

        [ProtoMember(4)]
        [ParameterAssociation("SelfCheckEEPROMSuccessStatus")]
        public bool IsCircuitGood { get; set; }

        [ProtoMember(5)]
        [ParameterAssociation("SelfCheckReceiverGrade")]
        private double _receiverGrade;

        public int ReceiverPercentGood
        {
            // Convert.ToInt32 rounds half to even, so a stored 50.5 reads 50 and 51.5 reads 52.
            // The front and rear microphone grades below round the same way.
            get { return Convert.ToInt32(_receiverGrade); }
            set { _receiverGrade = value; }
        }

        [ProtoMember(6)]
        [ParameterAssociation("SelfCheckFrontMicGrade")]
        private double _frontMicGrade;

        public int FrontMicrophonePercentGood
        {
            get { return Convert.ToInt32(_frontMicGrade); }
            set { _frontMicGrade = value; }
        }

        [ProtoMember(7)]
        [ParameterAssociation("SelfCheckRearMicGrade")]
        private double _rearMicGrade;

        public int RearMicrophonePercentGood
        {
            get { return Convert.ToInt32(_rearMicGrade); }
            set { _rearMicGrade = value; }
        }

        [ProtoMember(8)]
        [ParameterAssociation("SelfCheckMobileAppDiagnosticAttemptCounter")]
        public int NumberOfUserRuns { get; set; }

        /// <summary>
        /// This has no ProtoMember or ParameterAssociation, so protobuf does not carry it and it is
        /// not bound to a device parameter.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }
    }
}
