using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Each spectrum is computed with AGC on, and with expansion on where it is supported.
    /// </summary>
    public interface IResponseSpectrums
    {
        /// <summary>
        /// AGC on and Expansion (if supported) on
        /// </summary>
        Spectrum SoftSpectrum { get; }
        /// <summary>
        /// AGC on and Expansion (if supported) on
        /// </summary>
        Spectrum MediumSpectrum { get; }
        /// <summary>
        /// AGC on and Expansion (if supported) on
        /// </summary>
        Spectrum LoudSpectrum { get; }
        /// <summary>
        /// AGC on and Expansion (if supported) on
        /// </summary>
        Spectrum MaxSpectrum { get; }

        /// <summary>
        /// AGC on and Expansion (if supported) on (but with forced zero AutoAcoustics offsets)
        /// </summary>
        Spectrum SoftSpectrum_IgnoreAutoAccOffsets { get; }
        /// <summary>
        /// AGC on and Expansion (if supported) on (but with forced zero AutoAcoustics offsets)
        /// </summary>
        Spectrum MediumSpectrum_IgnoreAutoAccOffsets { get; }
        /// <summary>
        /// AGC on and Expansion (if supported) on (but with forced zero AutoAcoustics offsets)
        /// </summary>
        Spectrum LoudSpectrum_IgnoreAutoAccOffsets { get; }
    }
}
