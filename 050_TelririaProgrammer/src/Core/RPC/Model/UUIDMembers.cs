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

        /// <summary>Orders UUIDs by their text, ignoring case.</summary>
        public static int Compare(UUID x, UUID y) => string.Compare(x?.Uuid, y?.Uuid, StringComparison.OrdinalIgnoreCase);
    }
}
