using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps;

namespace PRINOZO.Fitting.Services.ProductUpdate
{
    /// <summary>
    /// An update service to help in updating hearing aid products to newer versions or 'platforms'.
    /// </summary>
    public interface IProductUpdateService : IFirmwareUpdateFailureDetector, IFittingService
    {
        /// <summary>
        /// Gets the available product update paths.
        /// </summary>
        /// <returns>A list of product update paths.</returns>
        Task<IReadOnlyList<IProductUpdatePath>> GetAvailableProductUpdatePathsAsync();

        /// <summary>
        /// Gets the progress steps.
        /// </summary>
        /// <param name="updatePath">The update path.</param>
        /// <returns>Returns the progress steps for a specific update path.</returns>
        IReadOnlyList<FirmwareUpdateProgress> GetProgressSteps(IProductUpdatePath updatePath);

        /// <summary>
        /// Asynchronous method used to update the connected hearing aid.
        /// </summary>
        /// <param name="programmerConnection">The programmer connection.</param>
        /// <param name="programmableDevice">The programmable device.</param>
        /// <param name="deviceConnection">The device connection.</param>
        /// <param name="updatePath">The update path.</param>
        /// <param name="fittingSessionType">The fitting session type</param>
        /// <param name="injectedFirmwareUpdatePostProcessingFunc">An optional injected post processing code which will only be run if the update is firmware update</param>
        /// <returns>True if the device connection is disposed as part of the update. This is an unfortunate consequence
        /// of the way <see cref="IFirmwareUpdater"/> works.</returns>
        Task<bool> UpdateAsync(
            IProgrammerConnection programmerConnection, 
            IProgrammableDevice programmableDevice,
            IDeviceConnection deviceConnection,
            IProductUpdatePath updatePath,
            FittingSessionType fittingSessionType,
            Func<IFirmwareUpdatePostProcessingState, Task> injectedFirmwareUpdatePostProcessingFunc = null);

        /// <summary>
        /// The progress changed event for product updates.
        /// </summary>
        event EventHandler<FirmwareUpdateProgressEventArgs> ProgressChanged;
    }
}
