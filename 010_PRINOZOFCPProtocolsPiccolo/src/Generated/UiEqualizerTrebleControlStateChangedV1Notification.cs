using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PRINOZO.TestTools.ProtocolExtractor.Generators.Extractor", "13.0.10143.0")]
    internal class UiEqualizerTrebleControlStateChangedV1Notification
        :
            IUiEqualizerTrebleControlStateChangedV1Notification
    {
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 0x09;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.EqualizerTrebleControl;
        private readonly IReadOnlyList<byte> _rawBytes;

        public UiEqualizerTrebleControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decodedValues = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Flags = decodedValues.Item2;
            Level = decodedValues.Item3;

            // Validate range(s)
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Flags, nameof(Flags), 0x00, 0xFF);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), 0x00, 0xFF);
        }

        public byte Length { get; }
        public byte Flags { get; }
        public byte Level { get; }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        public static IReadOnlyList<byte> ToBytes(byte flags, byte level)
        {
            var result = new List<byte>();
            result.AddRange(((int)CmdId).ToBigEndianBytes());
            result.Add(SubcmdId);
            byte length = 0x04;
            result.Add(length);
            result.AddRange(((int)ObjectId).ToBigEndianBytes(2));
            result.AddRange(flags.ToBigEndianBytes());
            result.AddRange(level.ToBigEndianBytes());
            return result;
        }

        public static (byte, byte, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if(bytes[0] != (byte)CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if(bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            byte length = (byte)bytes[2];
            if(bytes.GetUInt16(3) != (int)ObjectId)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            byte flags = bytes.Count < 6 ? (byte)0 : bytes[5];
            byte level = bytes.Count < 7 ? (byte)0 : bytes[6];
            remainingBytes = bytes.Count > length + 0x03 ? bytes.SliceArray(length + 0x03, bytes.Count - (length + 0x03)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, level);
        }

        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            if (notification.ArgumentBytes.GetUInt16(1) != (int)ObjectId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 7)
            {
                return false;
            }
            if (bytes[0] != (byte)CmdId)
            {
                return false;
            }
            if (bytes[1] != SubcmdId)
            {
                return false;
            }
            if (bytes.GetUInt16(3) != (int)ObjectId)
            {
                return false;
            }
            return true;
        }
        public override string ToString()
        {
            var builder = new StringBuilder(nameof(UiEqualizerTrebleControlStateChangedV1Notification));
            builder.Append($"({nameof(SubcmdId)}: {SubcmdId}");
            builder.Append($", {nameof(Length)}: {Length}");
            builder.Append($", {nameof(ObjectId)}: {ObjectId}");
            builder.Append($", {nameof(Flags)}: {Flags}");
            builder.Append($", {nameof(Level)}: {Level}");
            builder.Append($")");
            return builder.ToString();
        }
    }
}
