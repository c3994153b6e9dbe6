using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

public static class UuidExtensions
{
    /// <summary>
    /// Where the rest of this codebase expects <see cref="Uuid"/>s to be encoded in most-significant byte order,
    /// the byte order is reversed for internal storage and comparison. This affects the arrangement of fields in
    /// GUIDs. Since the primary reason to use a <see cref="Guid"/> in this codebase is to interface with native
    /// Windows APIs, this method will produce a <see cref="Guid"/> with MSB0 fields so that it can be compared
    /// with, say, a <see cref="Uuid"/> whose <see cref="Uuid.MostSignificantByte"/> is 0x00 but Windows is
    /// expecting an Empty GUID whose first byte is 0x00000000.
    /// </summary>
    /// <remarks>
    /// C#'s <see cref="Guid"/> modifies the byte order of data and groups when written to or read from a string:
    /// example: Empty GUID 00000000-0000-0000-0000-000000000000.
    ///                       4 B-| 2 B-++2 B-++2 B-++   6 Bytes     |
    ///                                   ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    /// The same memory is represented differently when deconstructed into a byte array or two UInt64s:
    /// example: Empty GUID 00000000000000000000000000000000
    ///                      0------++++ Byte + Lowest Byte-------| LE
    ///                      ++++++++++-Highest Byte + 0----------0 BE
    /// </remarks>
    public static Guid ToWindowsGuid(this Uuid uuid)
    {
        // The inverse of Guid.ToUuid: the same three field reversals, so converting there and back
        // returns the same value.
        byte[] gbytes = uuid.To16ByteArray();
        // E.g. bytes 01 02 03 04 become 04 03 02 01, the order the Guid constructor reads as first
        // field 0x01020304.
        gbytes.AsSpan(0, 4).Reverse();
        gbytes.AsSpan(4, 2).Reverse();
        gbytes.AsSpan(6, 2).Reverse();
        return new Guid(gbytes);
    }
}
