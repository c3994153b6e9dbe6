/*
 * Creates a new MirroringParameterWriter on each CreateParameterWriter call. Each writer receives
 * the IDigitalParameterAccess held in the field marked NeedsDependency, so all writers from one
 * factory share that access object.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory
{
    public class MirroringParameterWriterFactory : IMirroringParameterWriterFactory
    {
        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;

        public IMirroringParameterWriter CreateParameterWriter()
        {
            return new MirroringParameterWriter(this._parameterAccess);
        }
    }
}
