/*
 * Pairs a minimum and a maximum Spectrum. Both must be non-null at construction and cannot change
 * afterwards, and nothing checks that one lies below the other.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public class SpectrumRange
    {
        public SpectrumRange(Spectrum minimumSpectrum, Spectrum maximumSpectrum)
        {
            MinimumSpectrum = ObjectExtensions.ThrowIfNull(minimumSpectrum, nameof(minimumSpectrum));
            MaximumSpectrum = ObjectExtensions.ThrowIfNull(maximumSpectrum, nameof(maximumSpectrum));
        }

        public Spectrum MinimumSpectrum { get; }

        public Spectrum MaximumSpectrum { get; }
    }
}
