using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Binaural.Framework
{
    /// <summary>
    /// Marks a member that is filled with the matching component of the other side's hearing aid when the two hearing
    /// aids of a binaural fitting are connected, and set back to null when they are disconnected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NeedsBinauralDependencyAttribute : Attribute, INeedsDependencyAttribute
    {
        public bool Required { get; set; } = true;

        public bool Rebindable { get; set; }
    }
}
