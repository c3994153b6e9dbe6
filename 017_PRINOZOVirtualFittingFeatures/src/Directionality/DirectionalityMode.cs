/*
 * Defines the directionality modes as a string-backed enumeration on StringEnumerationBase, with
 * one shared static instance per mode built from its name. Omni, Directional, Dynamic and Adaptive
 * are the values the preset extension checks test against; None is not among them.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Directionality
{
    public class DirectionalityMode : StringEnumerationBase<DirectionalityMode>
    {
        public DirectionalityMode() { }

        public DirectionalityMode(string mode) : base(mode) {}

        public static DirectionalityMode None { get; } = new DirectionalityMode("None");
        public static DirectionalityMode Omni { get; } = new DirectionalityMode("Omni");
        public static DirectionalityMode Directional { get; } = new DirectionalityMode("Directional");
        public static DirectionalityMode Dynamic { get; } = new DirectionalityMode("Dynamic");
        public static DirectionalityMode Adaptive { get; } = new DirectionalityMode("Adaptive");
    }
}
