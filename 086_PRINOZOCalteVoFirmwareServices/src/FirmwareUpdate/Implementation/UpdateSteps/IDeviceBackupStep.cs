/*
 * Adds two queries to a firmware update step that name the parameters a device backup must deal
 * with. One gives the parameters of ignored blocks that still need parameter set values, and the
 * other gives the blocks to restore. Both read through the parameter access the caller passes in.
 */
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    public interface IDeviceBackupStep : IFirmwareUpdateStep
    {
        IEnumerable<ParameterIdentifier> GetParametersFromIgnoredBlocksRequiringParameterSetValues(IMemoryBlockAndParameterAccess parameterAccess);
        /// <summary>
        /// Unlike the enumerable above, this returns an indexed read-only list, so callers can
        /// count and index the blocks directly.
        /// </summary>
        IReadOnlyList<ParameterIdentifier> GetBlocksToRestore(IMemoryBlockAndParameterAccess parameterAccess);
    }
}
