/*
 * Adds the capability bit, shared fields and an overload that builds the 24-bit filespec from a
 * file id and a file type byte.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Service: Afs - Service ID: 2 - Version: 1
    /// Class:   AfsOpenFileV1Command - CmdId: 42 - DF:OpenFileV1(uint24 filespec, AfsOpenModesV1 mode):Empty
    /// </summary>
    internal partial class AfsOpenFileV1Command
    {
        #region Constructing

        /// <summary>
        /// Looked up in the capabilities set by the constructor to decide IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 10;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #endregion

        #region Methods
        public Task OpenFileAsync(uint fileId, FileTypeIds fileTypeId, AfsOpenModesV1 mode)
        {
            // The type goes in the low byte and the id above it, so fileId 0x0105 and type 3 give
            // 0x010503. A fileId of 0x10000 or more exceeds the 24-bit range that CreateCommand
            // enforces.
            uint filespec = (fileId << 8) | (byte)fileTypeId;
            return OpenFileAsync(filespec, mode);
        }

        #endregion
    }
}
