using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// A volume control with a gain of its own for the reference test of a hearing aid test.
    /// </summary>
    public interface IReferenceTestVolumeControlFeature
    {
        IAdjustment<int> ReferenceTestGain { get; }
    }
}
