/*
 * Marker attribute for methods; it carries no data.
 */
using System;

namespace PRINOZO.Common.ComponentFramework
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CallWhenDependenciesAreResolvedAttribute : Attribute
    {
    }
}
