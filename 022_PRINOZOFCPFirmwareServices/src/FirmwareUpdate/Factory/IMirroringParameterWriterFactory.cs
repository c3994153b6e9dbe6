/*
 * Declares a factory whose CreateParameterWriter takes no arguments and returns an
 * IMirroringParameterWriter.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory
{
    public interface IMirroringParameterWriterFactory
    {
        IMirroringParameterWriter CreateParameterWriter();
    }
}
