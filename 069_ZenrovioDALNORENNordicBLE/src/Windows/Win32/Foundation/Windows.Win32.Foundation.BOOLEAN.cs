/*
 * Adds conversions between C# bool and the one-byte BOOLEAN. True is stored as 1 and false as 0,
 * and the stored byte is reinterpreted as a bool to convert back.
 */
using Windows.Win32.Foundation;

namespace Windows.Win32.Foundation
{
    partial struct BOOLEAN
    {
        internal unsafe BOOLEAN(bool value) => Value = value ? (byte)1 : (byte)0;

        public static unsafe implicit operator bool(BOOLEAN value)
        {
            byte bValue = value.Value;
            return *(bool*)&bValue;
        }

        public static implicit operator BOOLEAN(bool value) => new BOOLEAN(value);
    }
}
