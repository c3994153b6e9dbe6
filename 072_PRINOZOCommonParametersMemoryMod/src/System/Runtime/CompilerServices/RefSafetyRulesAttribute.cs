/*
 * An internal attribute allowed once per module, which stores the single integer passed to its
 * constructor in Version.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int a)
        {
            this.Version = a;
        }
    }
}
