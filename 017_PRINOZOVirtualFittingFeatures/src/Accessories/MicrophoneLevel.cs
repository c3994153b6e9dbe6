/*
 * Lists three microphone level values, On, Reduced and Off, as shared named instances of a
 * string-based enumeration built from matching strings.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class MicrophoneLevel : StringEnumerationBase<MicrophoneLevel>
    {
        public MicrophoneLevel() { }
        public MicrophoneLevel(string action) : base(action) { }

        public static MicrophoneLevel On { get; } = new MicrophoneLevel("On");
        public static MicrophoneLevel Reduced { get; } = new MicrophoneLevel("Reduced");
        public static MicrophoneLevel Off { get; } = new MicrophoneLevel("Off");
    }
}
