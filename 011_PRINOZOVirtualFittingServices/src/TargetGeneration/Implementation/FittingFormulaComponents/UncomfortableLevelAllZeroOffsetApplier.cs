namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    using System.Runtime.CompilerServices;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    /// <summary>	Uncomfortable level all zero offset. </summary>
    /// <remarks>
    ///     The only difference between this class and the <see cref="UncomfortableLevelOffsetApplier" /> class is
    ///     that it does not apply the 12/6 dB uncomfortable level offset fitting.
    /// </remarks>

    public class UncomfortableLevelAllZeroOffsetApplier : IUncomfortableLevelOffsetApplier
    {
        /// <summary>	Gets the uncomfortable level offset corrected target. </summary>
        /// <remarks>
        ///     At the minimum, we need to double check the range of the output of this method to make sure it is
        ///     reasonable.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        ///     Thrown when one or more required arguments are null.
        /// </exception>
        /// <param name="input">			The input. </param>
        /// <param name="fittingFormulaName">	Name of the fitting formula. </param>
        /// <returns>	The uncomfortable level offset corrected target. </returns>
        public Spectrum CreateUncomfortableLevelOffsetAppliedMaximumTarget(Spectrum input, FittingFormulaName fittingFormulaName)
        {
            // Both arguments are null-checked even though neither is used, so callers see the same
            // ArgumentNullException behaviour as with UncomfortableLevelOffsetApplier.
            input.ThrowIfNull(nameof(input));
            fittingFormulaName.ThrowIfNull(nameof(fittingFormulaName));

            // The same instance is returned unchanged, so a caller that mutates the result also
            // mutates its own input.
            return input;
        }
    }
}
