/*
 * Defines the three fall detection sensitivity levels as a string-backed enumeration on
 * StringEnumerationBase, each a shared static instance built from its name, which the factory
 * reads through a string-based position map.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.EmergencyManagement
{
    public class FallDetectionSensitivity : StringEnumerationBase<FallDetectionSensitivity>
    {
        public FallDetectionSensitivity() { }

        public FallDetectionSensitivity(string setting) : base(setting) {}

        public static FallDetectionSensitivity Low { get; } = new FallDetectionSensitivity("Low");
        public static FallDetectionSensitivity Normal { get; } = new FallDetectionSensitivity("Normal");
        public static FallDetectionSensitivity High { get; } = new FallDetectionSensitivity("High");
    }
}
