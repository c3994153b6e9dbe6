using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    public interface IFirmwareDefinitionStateProvider
    {
        /// <summary>With a use-case name the state is cached and shared by every caller of that use case.</summary>
        FirmwareDefinitionState GetFirmwareDefinitionState(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, string useCaseName = null);
    }
}
