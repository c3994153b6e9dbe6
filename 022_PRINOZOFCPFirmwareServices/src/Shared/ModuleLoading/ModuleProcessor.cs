/*
 * Writes an object image supplied by a subclass into device memory, runs it as a subprogram, and
 * then waits until the device answers again. The ObjectFile property loads the image once through
 * LoadObjectFile and keeps it. UploadModuleToDeviceAsync hands each memory bank's segments to
 * AsyncImageWriter, which turns byte offsets into word addresses using MemoryBankProperties. The
 * two execute methods share one sequence: call the image's entry point, wait the expected run
 * time, then retry a connection test until it succeeds, runs out of attempts or times out. Which
 * connection test is used depends on whether a programmable device is passed in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading
{
    public abstract class ModuleProcessor
    {
        /// <summary>
        /// The write and call commands are marked as needed dependencies. The refresh-status and
        /// busy-status fields below are marked Required = false, so they may be absent.
        /// </summary>
        [NeedsDependency]
        private readonly IWriteDataCommand _writeCommand;

        [NeedsDependency(Required = false)]
        private readonly IRefreshStatusCommand _refreshStatusCommand;

        [NeedsDependency(Required = false)]
        private readonly IBusyStatus _isBusyStatusCommand;

        [NeedsDependency]
        private readonly ICallSubprogramCommand _execCommand;
        /// <summary>
        /// Polls the device after a subprogram call. When no retry service is passed,
        /// RetryService.Common is used.
        /// </summary>
        private readonly IRetryService _retry;
        
        /// <summary>
        /// Cache for the ObjectFile getter. It stays null until an image with an entry point has
        /// been loaded.
        /// </summary>
        private IObjectFile _objectFile;

        /// <summary>
        /// The other constructors chain here. A null memoryBankProperties throws through
        /// ThrowIfNull.
        /// </summary>
        protected ModuleProcessor(Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties, IRetryService retry = null)
        {
            _retry = retry ?? RetryService.Common;
            MemoryBankProperties = PRINOZO.Common.Extensions.System.ObjectExtensions.ThrowIfNull(memoryBankProperties, nameof(memoryBankProperties));;
        }

        /// <summary>
        /// Sets only the call and write commands; this constructor does not assign the refresh and
        /// busy status fields.
        /// </summary>
        protected ModuleProcessor(Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties, ICallSubprogramCommand execCommand, IWriteDataCommand writeCommand, IRetryService retry = null)
            :
            this(memoryBankProperties, retry)
        {
            _execCommand = execCommand;
            _writeCommand = writeCommand;
        }

        protected ModuleProcessor(Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties, ICallSubprogramCommand execCommand, IWriteDataCommand writeCommand, IRefreshStatusCommand refreshStatusCommand, IBusyStatus isBusyStatusCommand, IRetryService retry = null)
            :
            this(memoryBankProperties, retry)
        {
            _execCommand = execCommand;
            _writeCommand = writeCommand;
            _refreshStatusCommand = refreshStatusCommand;
            _isBusyStatusCommand = isBusyStatusCommand;
        }

        /// <summary>
        /// An image without an entry point throws and is not cached, so the next access calls
        /// LoadObjectFile again.
        /// </summary>
        private IObjectFile ObjectFile
        {
            get 
            {
                if (_objectFile == null)
                {
                    var objectFile = LoadObjectFile();
                    if (!objectFile.EntryPoint.HasValue)
                    {
                        throw new InvalidOperationException("Invalid device module: specified image has no entry point defined.");
                    }
                    _objectFile = objectFile;
                }
                return _objectFile; 
            }
        }

        /// <summary>
        /// AsyncImageWriter reads WordSizeInBytes from this map for each bank it writes. Writing to
        /// a bank that has no entry throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        protected Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; }

        /// <summary>
        /// The first call also triggers the image load. AsyncImageWriter is passed as the callback
        /// that receives each memory and its segments.
        /// </summary>
        protected async Task UploadModuleToDeviceAsync()
        {
            await ObjectFile.WriteImageAsync(AsyncImageWriter).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the status-based test: the device counts as back once a status refresh completes
        /// and IsBusy is false. The attempt count is left at its UInt32.MaxValue default, so in
        /// practice the timeout is the only limit.
        /// </summary>
        protected async Task ExecuteSubprogramAsync(TimeSpan expectedExecutionTime, TimeSpan timeout, TimeSpan timeBetweenCompletionChecks)
        {
            var connectionTestFunc = ConnectionTestFunc(null, null);
            await ExecuteSubprogramPrivateAsync(expectedExecutionTime, timeout, timeBetweenCompletionChecks, connectionTestFunc).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the connection-based test and also caps the number of polls at
        /// maximumConnectionAttempts.
        /// </summary>
        protected async Task ExecuteSubprogramWithoutResponseAsync(TimeSpan expectedExecutionTime, TimeSpan timeout, TimeSpan timeBetweenCompletionChecks, uint maximumConnectionAttempts, IProgrammableDevice programmableDevice, IDeviceConnection deviceConnection)
        {
            var connectionTestFunc = ConnectionTestFunc(programmableDevice, deviceConnection);
            await ExecuteSubprogramPrivateAsync(expectedExecutionTime, timeout, timeBetweenCompletionChecks, connectionTestFunc, maximumConnectionAttempts).ConfigureAwait(false);
        }

        private Func<Task<bool>> ConnectionTestFunc(IProgrammableDevice programmableDevice, IDeviceConnection deviceConnection)
        {
            Func<Task<bool>> tryDeviceCheckFromRefreshStatusAvailable = async () =>
            {
                await _refreshStatusCommand.RefreshStatusAsync().ConfigureAwait(false);
                return !_isBusyStatusCommand.IsBusy;
            };
            Func<Task<bool>> testForLogicalConnection = () => deviceConnection.IsConnectedAsync();
            
            // The choice depends only on whether programmableDevice is non-null. Even then, the
            // test queries deviceConnection, not the device object.
            var connectionTestFunc = (programmableDevice != null) ? testForLogicalConnection : tryDeviceCheckFromRefreshStatusAvailable;

            return connectionTestFunc;
        }

        /// <summary>
        /// The steps must run in this order: start the subprogram, wait, then poll. The entry point
        /// is narrowed to ushort for the command, so only its low 16 bits are sent.
        /// </summary>
        private async Task ExecuteSubprogramPrivateAsync(TimeSpan expectedExecutionTime, TimeSpan timeout, TimeSpan timeBetweenCompletionChecks, Func<Task<bool>> connectionTestFunc, uint maximumConnectionAttempts = UInt32.MaxValue)
        {
            await _execCommand.CallSubprogramAsync((ushort)ObjectFile.EntryPoint.Value).ConfigureAwait(false);

            // Waits the expected run time before the first check, so polling does not start while
            // the subprogram is still expected to be running.
            Thread.Sleep(expectedExecutionTime);

            // With throwExceptionIfUnsuccessful false, a failure comes back in the result. It is
            // then rethrown below with the last exception attached as the inner exception.
            var tryConnectedAgainResult = await _retry.AttemptAsync(connectionTestFunc, maximumConnectionAttempts, timeout, timeBetweenCompletionChecks, throwExceptionIfUnsuccessful: false).ConfigureAwait(false);
            if (!tryConnectedAgainResult.Success)
            {
                throw new InvalidOperationException("Could not re-establish communication with the device after executing a subprogram.", tryConnectedAgainResult.Exception);
            }
        }

        private async Task AsyncImageWriter(MemoryIdentifier memory, BufferSegmentCollection segments)
        {
            foreach (var segment in segments)
            {
                // The word address is the byte index divided by the bank's word size, using
                // integer division. With WordSizeInBytes 2, byte index 100 gives address 50, and
                // byte index 101 also gives 50.
                await _writeCommand.WriteAsync(segment.Data, memory, segment.Location.ByteIndex / MemoryBankProperties[memory].WordSizeInBytes).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Subclasses supply the image. After a successful load with an entry point, it is called
        /// only once per instance.
        /// </summary>
        protected abstract IObjectFile LoadObjectFile();
    }
}
