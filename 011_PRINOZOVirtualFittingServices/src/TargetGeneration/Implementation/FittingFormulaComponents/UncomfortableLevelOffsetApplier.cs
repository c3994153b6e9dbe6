namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    /// <summary>
    ///     Used to apply offsets to the uncomfortable level targets. The values are determined as follows:
    ///     0 dB for DSL IO 5.0 and NAL-R. 12 dB for ESTAT. 6 dB for all other fitting formulas.
    /// </summary>

    public class UncomfortableLevelOffsetApplier : IUncomfortableLevelOffsetApplier
    {
        /// <summary>	Converts an input across to an uncomfortable level offset corrected target. </summary>
        /// <remarks>
        ///     At the minimum, we need to double check the range of the output of this method to make sure it is
        ///     reasonable.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when one or more required arguments are null.
        /// </exception>
        /// <param name="input">			The input. </param>
        /// <param name="fittingFormulaName">	Name of the fitting formula. </param>
        /// <returns>	A Spectrum with an uncomfortable level offset applied. </returns>
        public Spectrum CreateUncomfortableLevelOffsetAppliedMaximumTarget(Spectrum input, FittingFormulaName fittingFormulaName)
        {
            input.ThrowIfNull(nameof(input));
            fittingFormulaName.ThrowIfNull(nameof(fittingFormulaName));
            // The offset is a single scalar added to every frequency point of the spectrum.
            var uncomfortableLevelOffset = GetUncomfortableLevelOffset(fittingFormulaName);
            // For example, an input of 100 dB at every frequency becomes 112 dB for ESTAT, 100 dB
            // for DSL IO 5.0 or NAL-R, and 106 dB for any other formula.
            return input + uncomfortableLevelOffset;
        }

        private static double GetUncomfortableLevelOffset(FittingFormulaName fittingFormulaName)
        {
            // Formula names are compared with ==, so this relies on FittingFormulaName equality
            // rather than on reference identity.
            if (fittingFormulaName == FittingFormulaName.Dslio5Rule || fittingFormulaName == FittingFormulaName.Nalr)
            {
                return 0;
            }

            if (fittingFormulaName == FittingFormulaName.Estat)
            {
                return 12;
            }

            // This is the fallback for every formula not listed above, including new ones, so a
            // newly added formula gets 6 dB unless it is handled here.
            return 6;
        }
    }
}
