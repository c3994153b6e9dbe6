/*
 * An internal attribute with no members, used only as a marker inside this assembly.
 */
namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
