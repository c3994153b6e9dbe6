using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Marks a component type or interface that containers keep out of their listings and support
    /// checks unless hidden components are asked for; it can still be fetched and fulfils
    /// dependencies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public sealed class HiddenCommandAttribute : Attribute
    {
        /// <summary>
        /// Documents that calling the command may change the device in a way callers must not do
        /// casually.
        /// </summary>
        public bool Unsafe { get; set; }
    }
}
