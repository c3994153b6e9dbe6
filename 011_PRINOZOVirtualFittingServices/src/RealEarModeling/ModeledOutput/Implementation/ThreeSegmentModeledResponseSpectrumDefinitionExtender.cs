/*
 * Returns an empty supplement for the three-segment modeled response, so this extender contributes
 * no additional spectrum definition entries.
 */
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides no-op modeled response definition extender functionality.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.IModeledResponseSpectrumDefinitionExtender" />
    public class ThreeSegmentModeledResponseSpectrumDefinitionExtender : IModeledResponseSpectrumDefinitionExtender
    {
        public IReadOnlyList<int> GetModeledResponseSupplement()
        {
            // Each call builds a new zero-length array, which a caller can enumerate without null
            // checks.
            return new int[0];
        }
    }
}
