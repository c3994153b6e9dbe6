using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Parameters.BufferManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps
{
    /// <summary>
    /// Implementation of <see cref="IFirmwareUpdateStep"/> that writes a given firmware image
    /// to the updating device.
    /// </summary>
    public class ImageLoadingStep : MultiImageLoadingStep
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageLoadingStep"/> class.
        /// </summary>
        /// <param name="firmwareImageFactory">A factory to create the firmware images to be written.</param>
        /// <param name="bufferManagerProvider">The buffer manager to use to write the image.</param>
        /// <param name="progress">The firmware update progress stage represented by this step.</param>
        /// <param name="stepDescription">A description for the step.</param>
        public ImageLoadingStep(
            Func<Task<IObjectFile>> firmwareImageFactory,
            Func<IFirmwareUpdateState, IBufferManager> bufferManagerProvider,
            FirmwareUpdateProgress? progress,
            string stepDescription)
            : base(() => ReturnImageCollection(firmwareImageFactory), bufferManagerProvider, progress, stepDescription)
        {
        }

        /// <summary>
        /// Wraps the single image in a one-element collection so the base step's multi-image write
        /// path is reused unchanged. The factory is invoked lazily, only when the step executes,
        /// not at construction.
        /// </summary>
        private static async Task<IReadOnlyList<IObjectFile>> ReturnImageCollection(Func<Task<IObjectFile>> firmwareImageFactory)
        {
            // The null check runs on first execution, not in the constructor, because the lambda
            // captures the factory and the base class only sees the wrapper.
            firmwareImageFactory.ThrowIfNull(nameof(firmwareImageFactory));

            var image = await firmwareImageFactory.Invoke().ConfigureAwait(false);

            // Exactly one entry; a null image from the factory is passed through into the
            // collection as is.
            return new IObjectFile[] { image };
        }
    }
}
