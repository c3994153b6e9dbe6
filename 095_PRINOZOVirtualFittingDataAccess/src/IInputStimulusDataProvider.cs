using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Provides the input stimulus spectra: the long-term average speech spectrum (LTASS) and the music spectrum at an
    /// input level, in 100 Hz or third-octave bands, and the filter of a non-acoustic input (streaming, telecoil, ...).
    /// </summary>
    public interface IInputStimulusDataProvider
    {
        Spectrum GetLtass100HzBandwidthAtLevel(int inputLevel);

        Spectrum GetLtassThirdOctaveBandwidthAtLevel(int inputLevel);

        Spectrum GetMusicSpectrum100HzBandwidthAtLevel(int inputLevel);

        Spectrum GetMusicSpectrumThirdOctaveBandwidthAtLevel(int inputLevel);

        Spectrum GetNonAcousticInputFilter(EnvironmentName environmentName);
    }
}
