using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of {@code cmdId == ENS_EVENT_GROUP_UI, subcmdId == UI_SUBCMD_CONTROL_STATE, objectId == ADAPTIVE_TUNING_CONTROL_OBJECT_ID} that is able to create itself from raw bytes and that contains properties for each of the defined parameters within {@code cmdId == ENS_EVENT_GROUP_UI, subcmdId == UI_SUBCMD_CONTROL_STATE, objectId == ADAPTIVE_TUNING_CONTROL_OBJECT_ID}.
    /// 
    /// This class is auto-generated. Do not edit manually.
    /// </summary>
    internal class UiAdaptiveTuningControlStateChangedV1Notification : IUiAdaptiveTuningControlStateChangedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public UiAdaptiveTuningControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, atActive, atValid, intent, environment) = FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            AtActive = atActive;
            AtValid = atValid;
            Intent = intent;
            Environment = environment;
        }

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public static byte SubcmdId { get; } = 9;

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.AdaptiveTuningControl;

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public bool AtActive { get; }

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public bool AtValid { get; }

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public AdaptiveTuningIntents Intent { get; }

        /// <summary>
        /// Available: since version 1.
        /// </summary>
        public AdaptiveTuningAcousticEnvironmentCategories Environment { get; }

        /// <summary>
        /// Returns the raw bytes that were used to create this instance.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Serializes all given values to an array of bytes.
        /// </summary>
        /// <exception cref="T:System.ArgumentOutOfRangeException" />
        /// <exception cref="T:System.Exception" />
        public static IReadOnlyList<byte> ToBytes(
            bool atActive,
            bool atValid,
            AdaptiveTuningIntents intent,
            AdaptiveTuningAcousticEnvironmentCategories environment)
        {
            var rawBytes = new List<byte>();

            // CmdId
            rawBytes.AddRange(6.ToBigEndianBytes(1));

            // SubcmdId
            rawBytes.Add(SubcmdId);

            // Length
            const byte length = 5;
            rawBytes.Add(length);

            // ObjectId
            rawBytes.AddRange(11.ToBigEndianBytes(2));

            // AtActive
            byte atActiveByte = default;
            if (atActive)
                atActiveByte |= 0x01;

            // AtValid
            if (atValid)
                atActiveByte |= 0x02;
            rawBytes.Add(atActiveByte);

            // Intent
            rawBytes.AddRange(((int) intent).ToBigEndianBytes(1));

            // Environment
            rawBytes.AddRange(((int) environment).ToBigEndianBytes(1));
            return rawBytes;
        }

        /// <summary>
        /// Tries to deserialize an instance of this event notification from the
        /// given bytes without knowing the concrete event notification type. To
        /// check whether the data can actually be deserialized call CanDeserialize
        /// method first.
        /// </summary>
        /// <exception cref="T:System.Exception" />
        public static (byte length, bool atActive, bool atValid, AdaptiveTuningIntents intent, AdaptiveTuningAcousticEnvironmentCategories environment) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Checking CmdId
            if (bytes[0] != 6)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);

            // Checking SubcmdId
            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value", null);

            // Parsing Length
            var length = bytes[2];

            // Checking ObjectId
            if (bytes.GetUInt16(3, true) != 11)
                throw new PiccoloProtocolCommandException("Unexpected objectId value", null);

            // Parsing AtActive
            var atActive = bytes.Count >= 6 ? (bytes[5] & 0x01) != default : false;

            // Parsing AtValid
            var atValid = bytes.Count >= 6 ? (bytes[5] & 0x02) != default : false;

            // Parsing Intent
            var intent = (AdaptiveTuningIntents) (bytes.Count >= 7 ? bytes[6] : default);

            // Parsing Environment
            var environment = (AdaptiveTuningAcousticEnvironmentCategories) (bytes.Count >= 8 ? bytes[7] : default);

            remainingBytes = bytes.Count > length + 3
                ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, atActive, atValid, intent, environment);
        }

        /// <summary>
        /// Checks if the given notification could be deserialized using this
        /// concrete event notification class.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
                return false;
            if (notification.EventId != SubcmdId)
                return false;
            if (notification.ArgumentBytes.Count < 6)
                return false;
            if (notification.ArgumentBytes.GetUInt16(1, true) != (int)ObjectId)
                return false;
            if (notification.ArgumentBytes.Count < 6)
                return false;
            return true;
        }

        /// <summary>
        /// Checks if the given bytes could be deserialized using this concrete
        /// event notification class.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 8)
                return false;
            if (bytes[0] != 6)
                return false;
            if (bytes[1] != SubcmdId)
                return false;
            if (bytes.GetUInt16(3, true) != 11)
                return false;
            return true;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("UiAdaptiveTuningControlStateChangedV1Notification(");

            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", ObjectId: {ObjectId}");
            sb.Append($", AtActive: {AtActive}");
            sb.Append($", AtValid: {AtValid}");
            sb.Append($", Intent: {Intent}");
            sb.Append($", Environment: {Environment}");

            sb.Append(")");

            return sb.ToString();
        }
    }
}
