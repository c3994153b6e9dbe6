/*
 * Adds conversions between C# bool and the 32-bit BOOL. A bool's byte is widened into Value, and
 * Value is narrowed to a byte and compared with zero to get a bool back.
 */
using Windows.Win32.Foundation;

namespace Windows.Win32.Foundation
{
    partial struct BOOL
    {
        internal unsafe BOOL(bool value) => Value = *(sbyte*)&value;

        public static unsafe implicit operator bool(BOOL value)
        {
            sbyte sValue = checked((sbyte)value.Value);
            return *(byte*)&sValue != 0;
        }

        public static implicit operator BOOL(bool value) => new BOOL(value);
    }
}
