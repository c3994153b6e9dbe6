/*
 * Adds soft, medium, loud and max spectra to IModelSpectrums, so it satisfies the T constraint of
 * the model-curve calls.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    public interface IModelGainSpectrums : IModelSpectrums
    {
        Spectrum SoftSpectrum { get; }
        Spectrum MediumSpectrum { get; }
        Spectrum LoudSpectrum { get; }
        Spectrum MaxSpectrum { get; }
    }
}
