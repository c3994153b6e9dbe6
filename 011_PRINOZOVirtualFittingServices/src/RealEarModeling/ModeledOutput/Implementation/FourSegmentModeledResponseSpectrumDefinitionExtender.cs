namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using System.Collections.Generic;

    /// <summary> This class is used to extend the supported modeled output spectrum definition for four segment devices. </summary>
    public class FourSegmentModeledResponseSpectrumDefinitionExtender : IModeledResponseSpectrumDefinitionExtender
    {
        /// <summary>Gets an extension to the modeled response frequency definition for four segment hardware.</summary>
        /// <remarks> This class exists so that the hardware specific logic required to model the 150 and 750 hz frequencies
        /// is not bleeded into the core engine implementation.</remarks>
        /// <returns>A list of frequencies to be added to ExternalEarSpectralDefinition.</returns>
        public IReadOnlyList<int> GetModeledResponseSupplement()
        {
            // These additional frequencies do not exist in an 8 segment system, but the model computes them
            // anyway for some reason and these are needed for 4 segment system.
            return new[] { 150, 750 };
        }
    }
}
