using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// A string enumeration of the speech time constants of the compressor; feature data names them in the
    /// "SpeechTimeConstant" position map.
    /// </summary>
    public class SpeechTimeConstant : StringEnumerationBase<SpeechTimeConstant>
    {
        public SpeechTimeConstant(string name) : base(name)
        {
        }

        public SpeechTimeConstant() { }

        public static SpeechTimeConstant CoilEnabled { get; } = new SpeechTimeConstant("CoilEnabled");

        public static SpeechTimeConstant CoilDisabled { get; } = new SpeechTimeConstant("CoilDisabled");

        public static SpeechTimeConstant CoilDisabledWithMandarin { get; } = new SpeechTimeConstant("CoilDisabledWithMandarin");
    }
}
