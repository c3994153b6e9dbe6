using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Provides accesss to the maximum gain values for each channel for a given <see cref="IHearingAidConfiguration"/>.
    /// </summary>
    public interface IMaximumMecoGainProvider
    {
        /// <summary>
        /// Gets the maximum meco gain parameter values.
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration.</param>
        /// <returns>The maximum Meco Gain parameter values.</returns>
        IReadOnlyList<double> GetMaximumMecoGainParameterValues(IHearingAidConfiguration hearingAidConfiguration);
    }
}
