using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// A string enumeration of the beep schemes that indicate volume control steps.
    /// </summary>
    public class IndicatorVolumeControlScheme : StringEnumerationBase<IndicatorVolumeControlScheme>
    {
        public IndicatorVolumeControlScheme(string name) : base(name)
        {
        }

        public IndicatorVolumeControlScheme() { }

        public static IndicatorVolumeControlScheme Scheme1 { get; } = new IndicatorVolumeControlScheme("Scheme1");

        public static IndicatorVolumeControlScheme Scheme2 { get; } = new IndicatorVolumeControlScheme("Scheme2");
    }
}
