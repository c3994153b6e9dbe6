/*
 * Writes an ordered collection of firmware images, fetched from a factory only when the step
 * executes, to the device. Each write goes through a buffer manager that the provider resolves
 * from the current update state, and every write is committed before the next one. If any EEPROM
 * segment of an image is decryptable, that image's EEPROM data is split. Segments meant for the
 * device go through the buffer manager and the rest go to the decryption module. Every other image
 * writes itself by calling back into the same write function.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule;
using PRINOZO.FCP.Parameters.BufferManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Implementation of <see cref="IFirmwareUpdateStep"/> that writes a collection of firmware images
    /// to the updating device.
    /// </summary>
    public class MultiImageLoadingStep : FirmwareUpdateStepBase
    {
        private readonly string _stepDescription;
        /// <summary>
        /// This provider is invoked on every write, so the buffer manager comes from the update
        /// state in effect at that moment.
        /// </summary>
        private readonly Func<IFirmwareUpdateState, IBufferManager> _bufferManagerProvider;
        /// <summary>
        /// The factory is invoked once per execution, so images are created when the step runs, not
        /// when it is constructed.
        /// </summary>
        private readonly Func<Task<IReadOnlyList<IObjectFile>>> _firmwareImagesFactory;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// This dependency is optional for the framework. It is only used for images whose EEPROM
        /// segments include decryptable ones.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDecryptionModuleProcessor _decryptionModuleProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiImageLoadingStep"/> class.
        /// </summary>
        /// <param name="firmwareImagesFactory">A factory to create the firmware images to be written.</param>
        /// <param name="bufferManagerProvider">The buffer manager to use to write the image.</param>
        /// <param name="progress">The firmware update progress stage represented by this step.</param>
        /// <param name="stepDescription">A description for the step.</param>
        public MultiImageLoadingStep(
            Func<Task<IReadOnlyList<IObjectFile>>> firmwareImagesFactory,
            Func<IFirmwareUpdateState, IBufferManager> bufferManagerProvider,
            FirmwareUpdateProgress? progress,
            string stepDescription)
        {
            Progress = progress;
            _stepDescription = stepDescription.ThrowIfNullOrWhiteSpace(nameof(stepDescription));
            _bufferManagerProvider = bufferManagerProvider.ThrowIfNull(nameof(bufferManagerProvider));
            _firmwareImagesFactory = firmwareImagesFactory.ThrowIfNull(nameof(firmwareImagesFactory));
        }

        /// <inheritdoc/>
        public override bool CanBeSkippedOnRecovery { get; } = true;

        /// <inheritdoc/>
        public override FirmwareUpdateProgress? Progress { get; }

        /// <inheritdoc/>
        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState)
        {
            _logger.Info(_stepDescription);

            // The image is given the bank and the segments. The function writes them under the
            // bank's name and awaits the commit, so each write reaches the device before the image
            // continues.
            Func<MemoryIdentifier, BufferSegmentCollection, Task> writeFunction = async (memoryBank, segmentsToWrite) =>
            {
                _logger.Info(FormattableString.Invariant($"Writing {segmentsToWrite.Count} BufferSegments to {memoryBank} memory bank."));

                var bufferManager = _bufferManagerProvider.Invoke(updateState);
                bufferManager.WriteBufferSegments(memoryBank.Name, segmentsToWrite);

                await bufferManager.CommitWritesAsync(true).ConfigureAwait(false);
            };

            var firmwareImages = await _firmwareImagesFactory.Invoke().ConfigureAwait(false);

            foreach (var firmwareImage in firmwareImages)
            {
                // A null result means the image has no EEPROM segments, so it goes straight to
                // WriteImageAsync.
                var eepromSegments = firmwareImage.BufferSegmentsFor(MemoryIdentifier.Eeprom);

                if (eepromSegments != null)
                {
                    // One decryptable segment is enough to split the EEPROM data into segments for
                    // the device and segments for the decryption module. The continue then skips
                    // WriteImageAsync for this image, so its EEPROM data is not written a second
                    // time.
                    if (eepromSegments.Any(x => x is DecryptableBufferSegment))
                    {
                        _logger.Debug("Processing image files for Roxo/Galteto1 compatability mode...");
                        await writeFunction.Invoke(MemoryIdentifier.Eeprom, eepromSegments.SegmentsDirectToDevice()).ConfigureAwait(false);
                        await _decryptionModuleProcessor.WriteAndDecryptAsync(eepromSegments.SegmentsForDecryptionModule()).ConfigureAwait(false);
                        continue;
                    }
                }

                await firmwareImage.WriteImageAsync(writeFunction).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The step is described by the same text it logs at the start of execution.
            return _stepDescription;
        }
    }
}
