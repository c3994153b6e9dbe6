using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// Provides an interface to determine the appropriate
    /// amount of gain for a given experience level
    /// </summary>
    public interface IGainAcclimationOffsetProvider
    {
        /// <summary>
        /// Gets the appropriate offset in gain given the current experience
        /// level
        /// </summary>
        /// <param name="experienceLevel">The current experience level</param>
        /// <returns>The resulting spectrum</returns>
        Spectrum GetOffset(GainExperience experienceLevel);

        /// <summary>
        /// Gets the spectrum definition
        /// </summary>
        SpectrumDefinition SpectrumDefinition { get; }
    }
}
