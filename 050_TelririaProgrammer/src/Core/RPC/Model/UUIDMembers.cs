using System;

namespace Telriria.Programmer
{
    public partial class UUID
    {
        public UUID(string uuid) : this()
        {
            Uuid = uuid;
        }

        /// <summary>The UUID's bytes in text order.</summary>
        public byte[] ToByteArray() => Convert.FromHexString(Uuid.Replace("-", string.Empty));

        /// <summary>UUIDs compare by value: services, characteristics and peripherals are matched by ID.</summary>
        public static bool operator ==(UUID left, UUID right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(UUID left, UUID right) => !(left == right);

        /// <summary>Orders UUIDs by their text, ignoring case.</summary>
        public static int Compare(UUID x, UUID y) => string.Compare(x?.Uuid, y?.Uuid, StringComparison.OrdinalIgnoreCase);
    }
}
