/*
 * Adds to the base firmware update detector one asynchronous call that builds an updater for an
 * update path the caller passes in. The interface holds no state. Beyond the base contract, it
 * only asks that the caller await the returned task to get the updater.
 */
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DeviceBackupService;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// An implementer must meet every member of IFirmwareUpdateDetector as well as the single call
    /// declared here.
    /// </summary>
    public interface IRecoverableFirmwareUpdateDetector : IFirmwareUpdateDetector
    {
        /// <summary>
        /// The task's result is the updater for exactly the given IProductUpdatePath, so callers
        /// that pick a path themselves get an updater matched to that choice.
        /// </summary>
        Task<IFirmwareUpdater> GetFirmwareUpdaterAsync(IProductUpdatePath updatePath);
    }
}
