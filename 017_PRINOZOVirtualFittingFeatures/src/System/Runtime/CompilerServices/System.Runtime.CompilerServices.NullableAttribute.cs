/*
 * Internal attribute that stores nullability flags as a byte array, whichever constructor is used.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute {
        public NullableAttribute(byte a)
        {
            // A single byte becomes a one-element array.
            NullableFlags = new byte[] { a };
        }
        public NullableAttribute(byte[] a)
        {
            // Keeps the caller's array itself, not a copy.
            NullableFlags = a;
        }
    }
}
