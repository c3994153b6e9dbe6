/*
 * Declares an asynchronous factory that builds an IStepBypassService from a logger, a digital
 * parameter access and the collection of update steps whose progress it tracks.
 */
using JetBrains.Annotations;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService
{
    public interface IStepBypassServiceFactory
    {
        Task<IStepBypassService> CreateAsync( ICategorizedLogger logger, IDigitalParameterAccess parameterAccess, IFirmwareUpdateStepCollection updateSteps);
    }
}
