using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// Builds the physical definitions of every parameter and memory block of a firmware configuration.
    /// </summary>
    public interface IParameterStateFactory
    {
        ParameterState CreateEmptyParameterState();

        /// <summary>With a use-case name the state is cached and shared by every caller of that use case.</summary>
        ParameterState Create(FirmwareConfigurationVersion configurationVersion, string useCaseName = null);
    }
}
