/*
 * Identifies a remote-programming message by parent type, side and child name, rendered as the
 * string "Parent_Side_Child". Parse turns such a string back into an instance. Equals matches
 * either another instance field by field or a string, compared case-insensitively against
 * ToString. GetHashCode combines the same three fields.
 */
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    public class MessageType : IMessageType
    {
        public ParentType ParentType { get; }
        public MessageSide Side { get; }
        public string ChildType { get; }

        public MessageType(ParentType parentType, MessageSide side, string childType)
        {
            ParentType = parentType;
            Side = side;
            ChildType = childType.ThrowIfNullOrEmpty(nameof(childType));
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{ParentType}_{Side}_{ChildType}");
        }

        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case MessageType other:
                    return ParentType == other.ParentType && Side == other.Side &&
                           ChildType == other.ChildType;
                // A string matches when it equals the underscore-joined form ignoring case, so
                // "a_b_c" and "A_B_C" would both match.
                case string str:
                    return str.Equals(ToString(), StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }

        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            int hashCode = 988709320;
            // Multiply-and-add combination of the three field hashes; swapping field order would
            // change the result.
            hashCode = hashCode * -1521134295 + ParentType.GetHashCode();
            hashCode = hashCode * -1521134295 + Side.GetHashCode();
            hashCode = hashCode * -1521134295 + ChildType.GetHashCode();
            // ReSharper restore NonReadonlyMemberInGetHashCode
            return hashCode;
        }

        public static MessageType Parse(string messageTypeString)
        {
            string[] messageTypeSegments = messageTypeString.Split('_');
            // Exactly three segments are required, so a child type that itself contains an
            // underscore splits into more parts and is rejected. Enum names are matched ignoring
            // case.
            if (messageTypeSegments.Length == 3 &&
                Enum.TryParse(messageTypeSegments[0], true, out ParentType parentType) &&
                Enum.TryParse(messageTypeSegments[1], true, out MessageSide direction))
            {
                return new MessageType(parentType, direction, messageTypeSegments[2]);
            }

            throw new ArgumentException($"Cannot parse string \"{messageTypeString}\" into a MessageType.", nameof(messageTypeString));
        }
    }
}
