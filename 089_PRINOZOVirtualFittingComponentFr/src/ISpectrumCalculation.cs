/*
 * Holds a spectrum result together with a trace of how it was reached. Sub-calculations are
 * themselves ISpectrumCalculation, so the trace can nest to any depth. The tracking calls take a
 * plain input spectrum, a whole calculation, or an operation with a spectrum or scalar operand and
 * its result.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// A spectrum result together with the tracked steps that produced it.
    /// </summary>
    public interface ISpectrumCalculation
    {
        string Description { get; }

        IReadOnlyList<ISpectrumCalculation> SubCalculations { get; }

        Spectrum GetResult();

        /// <summary>
        /// Sets the final result and its description together.
        /// </summary>
        void SetResult(Spectrum result, string description);

        void TrackCalculation(Spectrum input, string description);

        void TrackCalculation(ISpectrumCalculation spectrumCalculation);

        void TrackCalculationWithResult(string description, string operation, Spectrum operand, Spectrum result);

        void TrackCalculationWithResult(string description, string operation, double operand, Spectrum result);

        void TrackCalculationWithResult(string operation, ISpectrumCalculation spectrumCalculation, Spectrum result);
    }
}
