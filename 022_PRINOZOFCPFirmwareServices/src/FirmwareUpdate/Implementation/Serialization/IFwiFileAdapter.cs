/*
 * Exposes the load operations of an FWI file by image identifier.
 */
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Edf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization
{
    public interface IFwiFileAdapter
    {
        /// <summary>
        /// Lets callers test for a load operation before asking GetLoadOperationImageAsync for its
        /// image under the same identifier.
        /// </summary>
        bool ContainsLoadOperation(string imageId);
        Task<IObjectFile> GetLoadOperationImageAsync(string imageId);
    }
}
