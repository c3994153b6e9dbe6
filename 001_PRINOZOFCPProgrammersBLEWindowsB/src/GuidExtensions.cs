using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

public static class GuidExtensions
{
    /// <summary>
    /// Where the rest of this codebase expects <see cref="Uuid"/>s to be encoded in most-significant byte order,
    /// the byte order is reversed for internal storage and comparison. This affects the arrangement of fields in
    /// GUIDs. Since the primary reason to use a <see cref="Guid"/> in this codebase is to interface with native
    /// Windows APIs, this method reverses the first three fields of the <see cref="Guid"/> so that the resulting
    /// <see cref="Uuid"/> can be compared with <see cref="Uuid"/>s used elsewhere in this codebase.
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
    public static Uuid ToUuid(this Guid guid)
    {
        // ToByteArray stores the first three fields least-significant byte first; only those 4, 2
        // and 2 bytes are reversed, and the last 8 bytes are kept as they are.
        byte[] gbytes = guid.ToByteArray();
        // E.g. a first field of 0x01020304 arrives as bytes 04 03 02 01 and leaves as 01 02 03 04.
        gbytes.AsSpan(0, 4).Reverse();
        gbytes.AsSpan(4, 2).Reverse();
        gbytes.AsSpan(6, 2).Reverse();
        return new Uuid(gbytes);
    }
}
