/*
 * Defines a string-backed enumeration with four named instances, Omni, FixedDirectional, Telecoil
 * and Streaming, each carrying its own name as its string value. The same four names make up the
 * non-Piccolo environment list in the adaptive tuning accessor.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class ExpanderThresholdKneePointInputType : StringEnumerationBase<ExpanderThresholdKneePointInputType>
    {
        public ExpanderThresholdKneePointInputType()
        {
        }

        public ExpanderThresholdKneePointInputType(string mode)
            : base(mode)
        {
        }

        public static ExpanderThresholdKneePointInputType Omni { get; } = new ExpanderThresholdKneePointInputType("Omni");

        public static ExpanderThresholdKneePointInputType FixedDirectional { get; } = new ExpanderThresholdKneePointInputType("FixedDirectional");

        public static ExpanderThresholdKneePointInputType Telecoil { get; } = new ExpanderThresholdKneePointInputType("Telecoil");

        public static ExpanderThresholdKneePointInputType Streaming { get; } = new ExpanderThresholdKneePointInputType("Streaming");
    }
}
