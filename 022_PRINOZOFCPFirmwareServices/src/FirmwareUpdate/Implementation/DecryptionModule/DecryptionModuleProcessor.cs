/*
 * Base class for the decryption-module processors. It keeps the module file content and format and
 * parses them into an object file for the ModuleProcessor upload path. Create picks a subclass by
 * platform. Subclasses implement WriteAndDecryptAsync, and WriteAndDecrypt blocks on it.
 * SegmentsForDecryptionModule in BufferSegmentCollectionExtensions yields the segment type these
 * methods take.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore;
using static PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore.CfxAndRCoreFile;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule
{
    public abstract class DecryptionModuleProcessor : ModuleProcessor, IDecryptionModuleProcessor
    {
        /// <summary>
        /// The module source text and its format, kept as given until LoadObjectFile parses them.
        /// </summary>
        private readonly string _decryptionModuleFileContent;
        private readonly Format _decryptionModuleFileFormat;

        /// <summary>
        /// Implementations walk the segments in order, split each into frames sized to the device
        /// buffer, and run the uploaded module on each frame.
        /// </summary>
        public abstract Task WriteAndDecryptAsync(IEnumerable<DecryptableBufferSegment> bufferSegments);

        /// <summary>
        /// Blocks on WriteAndDecryptAsync through AwaitSynchronously. The subclass awaits use
        /// ConfigureAwait(false), so their continuations do not need the caller's synchronization
        /// context.
        /// </summary>
        public void WriteAndDecrypt(IEnumerable<DecryptableBufferSegment> bufferSegments)
        {
            WriteAndDecryptAsync(bufferSegments).AwaitSynchronously();
        }

        /// <summary>
        /// Picks the processor for the platform. Only Roxo takes key pointers; every other platform
        /// than Roxo or Galteto1 throws.
        /// </summary>
        public static IDecryptionModuleProcessor Create(
            FirmwareConfigurationVersion firmwareConfigVersion,
            string decryptionModuleFileContent,
            Format decryptionModuleFileFormat,
            ushort[] decryptionKeyPointers,
            IDigitalParameterAccess parameterAccess,
            Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties,
            ICategorizedLogger logger,
            ICallSubprogramCommand execCommand,
            IWriteDataCommand writeCommand,
            IRefreshStatusCommand refreshStatusCommand,
            IBusyStatus isBusyStatusCommand)
        {
            // Only the platform of firmwareConfigVersion is used here. Each subclass null-checks
            // parameterAccess; the other dependencies are passed through as given.
            switch (firmwareConfigVersion.FirmwarePlatform)
            {
                case FirmwarePlatform.Roxo:
                    return new DecryptionModuleProcessorRoxo(
                        decryptionModuleFileContent,
                        decryptionModuleFileFormat,
                        decryptionKeyPointers,
                        parameterAccess,
                        memoryBankProperties,
                        logger,
                        execCommand,
                        writeCommand,
                        refreshStatusCommand,
                        isBusyStatusCommand);

                case FirmwarePlatform.Mersenne:
                    return new DecryptionModuleProcessorGalteto1(
                        decryptionModuleFileContent,
                        decryptionModuleFileFormat,
                        parameterAccess,
                        memoryBankProperties,
                        logger,
                        execCommand,
                        writeCommand,
                        refreshStatusCommand,
                        isBusyStatusCommand);

                default:
                    throw new ArgumentException("Cannot decrypt buffer segments on this device.", nameof(firmwareConfigVersion));
            }
        }

        protected DecryptionModuleProcessor(
            string decryptionModuleFileContent,
            Format decryptionModuleFileFormat,
            Dictionary<MemoryIdentifier,
            MemoryProperties> memoryBankProperties,
            ICallSubprogramCommand execCommand,
            IWriteDataCommand writeCommand,
            IRefreshStatusCommand refreshStatusCommand,
            IBusyStatus isBusyStatusCommand)
            : base(memoryBankProperties, execCommand, writeCommand, refreshStatusCommand, isBusyStatusCommand)
        {
            // string.IsNullOrEmpty rejects both null and empty content, and both cases raise
            // ArgumentNullException. The format is not validated.
            if (string.IsNullOrEmpty(decryptionModuleFileContent))
            {
                throw new ArgumentNullException(nameof(decryptionModuleFileContent));
            }

            _decryptionModuleFileFormat = decryptionModuleFileFormat;
            _decryptionModuleFileContent = decryptionModuleFileContent;
        }

        /// <summary>
        /// Parses the stored content with CfxAndRCoreFile.Parse in the stored format, using the
        /// memory bank properties held by ModuleProcessor.
        /// </summary>
        protected override IObjectFile LoadObjectFile()
        {
            return CfxAndRCoreFile.Parse(_decryptionModuleFileFormat, _decryptionModuleFileContent, this.MemoryBankProperties);
        }
    }
}
