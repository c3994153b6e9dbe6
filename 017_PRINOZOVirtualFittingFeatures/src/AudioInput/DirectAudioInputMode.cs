/*
 * Lists the direct audio input modes as shared, string-named instances built on
 * StringEnumerationBase, where the string passed to each constructor matches the property name.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
    public class DirectAudioInputMode : StringEnumerationBase<DirectAudioInputMode>
    {
        public DirectAudioInputMode()
        {}
        public DirectAudioInputMode(string mode) : base(mode) { }

        public static DirectAudioInputMode Disabled { get; } = new DirectAudioInputMode("Disabled");
        public static DirectAudioInputMode DAIOnly { get; } = new DirectAudioInputMode("DAIOnly");
        /// <summary>
        /// No numeric gain is stored; the dB figure exists only inside the string name, and the
        /// dynamic variants have no 0 dB value.
        /// </summary>
        public static DirectAudioInputMode StaticHAPlus0DbDAI { get; } = new DirectAudioInputMode("StaticHAPlus0DbDAI");
        public static DirectAudioInputMode StaticHAPlus6dBDAI { get; } = new DirectAudioInputMode("StaticHAPlus6dBDAI");
        public static DirectAudioInputMode StaticHAPlus10dBDAI { get; } = new DirectAudioInputMode("StaticHAPlus10dBDAI");
        public static DirectAudioInputMode DynamicHAPlus6dBDAI { get; } = new DirectAudioInputMode("DynamicHAPlus6dBDAI");
        public static DirectAudioInputMode DynamicHAPlus10dBDAI { get; } = new DirectAudioInputMode("DynamicHAPlus10dBDAI");
    }
}
