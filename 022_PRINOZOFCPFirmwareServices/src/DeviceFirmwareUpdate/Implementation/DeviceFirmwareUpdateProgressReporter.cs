/*
 * Decouples DFU progress reports from their listeners: callers enqueue status snapshots, and one
 * background loop started in the constructor dequeues them in order and raises
 * FirmwareUpdateProgressChanged. Handlers therefore run on that loop rather than on the reporting
 * thread, and an exception thrown by a handler is logged without stopping later reports. Dispose
 * cancels the loop and waits for it to end.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    public sealed class DeviceFirmwareUpdateProgressReporter : IDeviceFirmwareUpdateProgressReporter,
                                                               IHasDeviceFirmwareUpdateImageTransferOperation,
                                                               IDisposable
    {
        /// <summary>
        /// Created without a capacity bound. It is the only link between the report methods and the
        /// loop.
        /// </summary>
        private readonly AsyncProducerConsumerQueue<DeviceFirmwareUpdateImageTransferStatus>
            _progressReportQueue = new AsyncProducerConsumerQueue<DeviceFirmwareUpdateImageTransferStatus>();

        private readonly CancellationTokenSource _progressTaskTokenSource = new CancellationTokenSource();
        private Task? _firmwareProgressUpdateTask;
        private readonly ICategorizedLogger _logger;

        public IDeviceFirmwareUpdatePackage UpdatePackage { get; }

        public DeviceFirmwareUpdateProgressReporter(IDeviceFirmwareUpdatePackage updatePackage,
                                                    ICategorizedLogger logger)
        {
            UpdatePackage = updatePackage.ThrowIfNull(nameof(updatePackage));
            _logger = logger.ThrowIfNull(nameof(logger));
            // The loop starts at once, so a status that is dequeued before any handler subscribes
            // is raised to no one and lost.
            _firmwareProgressUpdateTask = Task.Run((Func<Task>)ProgressReportTaskRoutineAsync);
        }

        public event EventHandler<DeviceFirmwareUpdateImageTransferStatus>? FirmwareUpdateProgressChanged;

        public Task ReportFirmwareUpdateProgressChangedAsync(DfuStatesV1 currentState,
                                                             DfuErrors agentErrorCode,
                                                             bool requestInProgress,
                                                             int? completedDataParcels = null,
                                                             int? totalPackageDataParcels = null,
                                                             int? completedScriptParcels = null,
                                                             int? totalScriptParcels = null)
        {
            // Builds the snapshot with the package id, or -1 if UpdatePackage is null, and returns
            // the enqueue task. Handlers run later on the loop and are not awaited by this task.
            return _progressReportQueue.EnqueueAsync(new DeviceFirmwareUpdateImageTransferStatus(UpdatePackage?.PackageIdentifier ?? -1,
                                                                                                requestInProgress,
                                                                                                totalPackageDataParcels,
                                                                                                completedDataParcels,
                                                                                                completedScriptParcels,
                                                                                                totalScriptParcels,
                                                                                                currentState,
                                                                                                agentErrorCode));
        }

        /// <summary>
        /// Synchronous counterpart of ReportFirmwareUpdateProgressChangedAsync. It builds the same
        /// snapshot and feeds the same queue, so reports from both methods are raised in the order
        /// they were enqueued.
        /// </summary>
        public void ReportFirmwareUpdateProgressChanged(DfuStatesV1 currentState,
                                                        DfuErrors agentErrorCode,
                                                        bool requestInProgress,
                                                        int? completedDataParcels = null,
                                                        int? totalPackageDataParcels = null,
                                                        int? completedScriptParcels = null,
                                                        int? totalScriptParcels = null)
        {
            _progressReportQueue.Enqueue(new DeviceFirmwareUpdateImageTransferStatus(UpdatePackage?.PackageIdentifier ?? -1,
                                                                                     requestInProgress,
                                                                                     totalPackageDataParcels,
                                                                                     completedDataParcels,
                                                                                     completedScriptParcels,
                                                                                     totalScriptParcels,
                                                                                     currentState,
                                                                                     agentErrorCode));
        }

        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        private async Task ProgressReportTaskRoutineAsync()
        {
            while (_progressTaskTokenSource.IsCancellationRequested == false)
            {
                try
                {
                    // Waits for the next status or for Dispose to cancel the token. Cancellation
                    // surfaces as OperationCanceledException and ends the loop.
                    DeviceFirmwareUpdateImageTransferStatus progressToReport = await _progressReportQueue
                                                                                    .DequeueAsync(_progressTaskTokenSource.Token)
                                                                                    .ConfigureAwait(false);
                    // Copying the delegate first means a handler removed between the null check
                    // and the call cannot cause a NullReferenceException.
                    EventHandler<DeviceFirmwareUpdateImageTransferStatus>? eventHandler = FirmwareUpdateProgressChanged;
                    eventHandler?.Invoke(this, progressToReport);
                }
                catch (OperationCanceledException)
                {
                    _logger.Debug(() => "Progress reporter task cancelled.");
                    break;
                }
                catch (Exception unhandledException)
                {
                    // Any other exception is logged and the loop continues, so one failing handler
                    // does not end progress reporting.
                    _logger.Warn("Progress reporter task caught unhandled exception invoking FirmwareUpdateProgressChanged event handler.", unhandledException);
                }
            }
        }

        private bool _disposed;

        public void Dispose()
        {
            if (_disposed == false)
            {
                // Cancelling first wakes the pending DequeueAsync, and the wait then blocks the
                // caller until the loop has exited. The _disposed flag makes later calls do
                // nothing.
                _progressTaskTokenSource.Cancel();
                _firmwareProgressUpdateTask.AwaitSynchronously();
                _disposed = true;
            }
        }
    }
}
