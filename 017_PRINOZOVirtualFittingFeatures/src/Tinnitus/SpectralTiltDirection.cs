namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The way a tinnitus spectral tilt moves the bands: toward bass raises the bands below the
    /// pivot frequency and lowers those above it, toward treble does the opposite.
    /// </summary>
    public enum SpectralTiltDirection
    {
        TowardBass,
        TowardTreble,

        // the names the tinnitus stimulus panel (096) gives its bass and treble tilt buttons
        Amplification = TowardBass,
        Occlusion = TowardTreble,
    }
}
