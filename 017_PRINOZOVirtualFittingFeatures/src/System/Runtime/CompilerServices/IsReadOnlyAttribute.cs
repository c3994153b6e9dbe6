/*
 * Declares an empty, sealed attribute usable only within this assembly.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
