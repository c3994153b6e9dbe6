/*
 * Looks up the definition-and-instantiation pair that matches a given logical parameter interface
 * version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface ILogicalParameterDefinitionAndInstantiationFactory
    {
        ILogicalParameterDefinitionAndInstantiation GetLogicalParameterDefinitionAndInstantiationForInterfaceVersion(ILogicalParameterInterfaceVersion interfaceVersion);
    }
}
