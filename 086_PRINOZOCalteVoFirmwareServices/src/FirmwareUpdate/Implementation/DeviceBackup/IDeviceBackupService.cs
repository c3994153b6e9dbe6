/*
 * Declares a device backup: saving parameter values together with the update path they belong to,
 * restoring them and the recovery path, checking whether a backup exists or the assembly version
 * changed, and deleting it.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using System.Collections.Generic;
using System.IO;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup
{
    public interface IDeviceBackupService
    {
        void Save(global::PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues valuesToBackup, IProductUpdatePath updatePath);
        DigitalInstrumentValues Restore();
        IProductUpdatePath GetRecoveryPath();
        bool HasAssemblyVersionChanged();
        bool DeviceBackupExists();
        void Delete();
    }
}
