using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
    /// <summary>
    /// Provides access to parameter identifiers relevant to frequency translation.
    /// </summary>
    public interface IFrequencyTranslationParameterIdentifierProvider
    {
        /// <summary>
        /// Gets the parameter identifier for the knee frequency.
        /// </summary>
        ParameterIdentifier KneeFrequencyParameter { get; }

        /// <summary>
        /// Gets the parameter identifier for the warping ratio.
        /// </summary>
        ParameterIdentifier WarpingRatioParameter { get; }

        /// <summary>
        /// Gets the parameter identifier for the splitting filter gain (i.e. the SpeechMap Premium shape).
        /// </summary>
        ParameterIdentifier SplittingFilterGainParameter { get; }
    }
}
