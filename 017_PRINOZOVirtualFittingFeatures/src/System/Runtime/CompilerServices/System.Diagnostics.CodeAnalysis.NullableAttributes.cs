/*
 * Declares an internal attribute holding one byte flag; it may appear once per class, delegate,
 * interface, method or struct and is not inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute {
        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
}
