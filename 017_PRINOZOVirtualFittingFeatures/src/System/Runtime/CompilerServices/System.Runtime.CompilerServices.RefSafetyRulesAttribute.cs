/*
 * Declares an internal, non-inherited attribute applied once per module, storing the integer
 * version passed to its constructor.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public RefSafetyRulesAttribute(Int32 version)
        {
            this.Version = version;
        }
    }
}
