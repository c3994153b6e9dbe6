/*
 * Turns the change between two experience levels into a spectrum counted in 2 dB steps, using
 * offsets from an injected provider. It takes the new level's offset minus the old one, halves
 * each frequency value and rounds it away from zero.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Calculates the position change of gain acclimation.
    /// </summary>
    public class GainAcclimationPositionChangeCalculator : IGainAcclimationChangeCalculator
    {
        [SubMembersNeedDependencies]
        private IGainAcclimationOffsetProvider _offsetProvider;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="offsetProvider">Offset Provider.</param>
        public GainAcclimationPositionChangeCalculator(IGainAcclimationOffsetProvider offsetProvider)
        {
            _offsetProvider = offsetProvider.ThrowIfNull("offsetProvider");
        }

        /// <inheritdoc />
        public Spectrum GetTwoDecibelGranularityPositionChangeSpectrum(GainExperience oldLevel, GainExperience newLevel)
        {
            // Either offset may be null, and that case is handled just below.
            Spectrum oldOffset = _offsetProvider.GetOffset(oldLevel);
            Spectrum newOffset = _offsetProvider.GetOffset(newLevel);

            if (oldOffset == null || newOffset == null)
            {
                // If either offset is missing, the result is all zeros on the provider's
                // definition, so callers always get a spectrum of the provider's size.
                return new Spectrum(Enumerable.Repeat(0.0, _offsetProvider.SpectrumDefinition.Count), _offsetProvider.SpectrumDefinition);
            }

            // Spectrum subtraction is taken as new minus old, so a move toward a more negative
            // offset gives negative values.
            var difference = newOffset - oldOffset;

            // Halving gives 2 dB units, and midpoint rounding moves away from zero: -6 gives -3,
            // -5 (-2.5) gives -3, and 3 (1.5) gives 2.
            var twoDecibelGranularityNumbers = difference.Frequencies.Select(frequency => Math.Round(difference[frequency] / 2, MidpointRounding.AwayFromZero)).ToList();

            return new Spectrum(twoDecibelGranularityNumbers, difference.Definition);
        }
    }
}
