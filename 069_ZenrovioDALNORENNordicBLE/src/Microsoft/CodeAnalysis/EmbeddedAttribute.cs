// This file was auto-generated. Do not modify.
#pragma warning disable
namespace Microsoft.CodeAnalysis{
using System;
/// <summary>Indicates that the compiler can emit this type.</summary>
/// <remarks>This type is not intended to be used by developers directly.</remarks>
internal sealed class EmbeddedAttribute : Attribute { }
} // namespace Microsoft.CodeAnalysis

// This file was auto-generated. Do not modify.
#pragma warning disable
namespace System.Runtime.CompilerServices {
using System;
/// <remarks>This type is not intended to be used by developers directly.</remarks>
internal sealed class IsReadOnlyAttribute : Attribute {}
} // namespace System.Runtime.CompilerServices
