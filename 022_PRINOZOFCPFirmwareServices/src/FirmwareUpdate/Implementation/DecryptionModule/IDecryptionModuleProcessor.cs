/*
 * Declares how a sequence of DecryptableBufferSegment values is written and decrypted. The same
 * segment sequence can be passed to an awaitable form or to a blocking form.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using static PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore.CfxAndRCoreFile;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    public interface IDecryptionModuleProcessor
    {
        Task WriteAndDecryptAsync(IEnumerable<DecryptableBufferSegment> bufferSegments);
        /// <summary>
        /// Synchronous counterpart of WriteAndDecryptAsync taking the same segments; it hands back
        /// no task to await.
        /// </summary>
        void WriteAndDecrypt(IEnumerable<DecryptableBufferSegment> bufferSegments);
    }
}
