/*
 * An internal attribute that carries a byte array of flags. It can be applied once to a class,
 * event, field, generic parameter, parameter, property or return value, and it is not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [
        AttributeUsage(AttributeTargets.Class |
                       AttributeTargets.Event |
                       AttributeTargets.Field |
                       AttributeTargets.GenericParameter |
                       AttributeTargets.Parameter |
                       AttributeTargets.Property |
                       AttributeTargets.ReturnValue,
                       AllowMultiple = false,
                       Inherited = false
        )
    ]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single byte is wrapped into a one-element array, so readers always find NullableFlags
        /// as an array.
        /// </summary>
        public NullableAttribute(byte a)
        {
            NullableFlags = new byte[] { a };
        }

        public NullableAttribute(byte[] a)
        {
            NullableFlags = a;
        }
    }
}
