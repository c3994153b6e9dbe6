using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    /// <summary>
    /// Noise level access for Galteto devices; all behaviour comes from the base, only the parameter
    /// differs.
    /// </summary>
    public class GaltetoNoiseGeneratorLevelAccess : NoiseGeneratorLevelAccessBase
    {
        public GaltetoNoiseGeneratorLevelAccess(double noiseGeneratorLevelIncrement) : 
            base(noiseGeneratorLevelIncrement)
        { }

        /// <summary>
        /// Parameter identifier given by name alone, with no group.
        /// </summary>
        protected override ParameterIdentifier NoiseGeneratorParameterIdentifier => new ParameterIdentifier("NoiseGeneratorLevel");
    }
}
