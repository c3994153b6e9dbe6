using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Tilts the tinnitus bands of a preset toward bass or treble around an acoustic target it keeps,
    /// and stores that target with the session.
    /// </summary>
    public interface ITinnitusSpectralTiltService : ISerializable
    {
        void TiltBands(int presetIndex, SpectralTiltDirection tiltDirection);

        bool SomeBandsCanTilt(int presetIndex, SpectralTiltDirection tiltDirection);

        void ReinitializeTiltBaseline(int presetIndex);
    }
}
