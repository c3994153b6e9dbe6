/*
 * Declares an asynchronous factory that returns a device backup service for a given parameter
 * access and logger. The application cache is optional and defaults to null.
 */
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup
{
    public interface IDeviceBackupServiceFactory
    {
        Task<IDeviceBackupService> GetOrCreateAsync(IDigitalParameterAccess parameterAccess, ICategorizedLogger logger, IApplicationCache applicationCache = null);
    }
}
