using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// Gets real time data from a fitting instrument, provides an acoustic view, and raises an event when that data is available.
    /// </summary>
    public class RealTimeDataRunner : IRealTimeDataRunner
    {
        /// <summary>
        /// Only the instrument reference is kept; support and the hearing aid controller are read
        /// from it again on every call, so they follow whatever the instrument currently holds.
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;
        private readonly IBasicLog _logger;

        /// <summary>
        /// Created in StartRealTimeData and disposed and nulled by the background task when it
        /// finishes, so it is non-null only while a run is in progress.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isRunning;
        /// <summary>
        /// Written by the background task and read by ExceptionOccurred without the lock; it is
        /// cleared at the start of each run, so it describes only the latest run.
        /// </summary>
        private bool _hasExceptionOccurred;

        private object _isRunningLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeDataRunner"/> class.
        /// </summary>
        /// <param name="fittingInstrument">The fitting instrument to get the real time data from.</param>
        /// <param name="logger">An optional logger.</param>
        /// <exception cref="ArgumentNullException">fittingInstrument is <c>null</c></exception>
        public RealTimeDataRunner(IFittingInstrument fittingInstrument, IBasicLog logger = null)
        {
            _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
            _logger = logger ?? BasicLogManager.GetLogger(typeof(RealTimeDataRunner));
        }

        /// <summary>
        /// If <c>true</c> then the <see cref="IFittingInstrument"/> supports getting real time data.
        /// </summary>
        public bool IsRealTimeDataSupported
        {
            get
            {
                // Only a live instrument can stream; any other source reports unsupported even if
                // its controller has the components.
                if (_fittingInstrument.Source == FittingInstrumentSource.Live)
                {
                    // Both lookups are nullable because the controller chain can be null; a null
                    // result counts as unsupported, the same as false.
                    bool? firmwareSupportsRealTimeData =
                        _fittingInstrument
                            .MarketedHearingAidController?
                            .HearingAidController?.IsComponentSupported<PRINOZO.Fitting.Services.RealTime.IRealTimeDataAcousticViewProvider>();
                    bool? deviceSupportsRealTimeData =
                        _fittingInstrument
                            .MarketedHearingAidController?
                            .HearingAidController?.IsComponentSupported<PRINOZO.FCP.FirmwareServices.RealTimeData.IRealTimeDataStreamReader>();

                    // Both the acoustic view provider and the stream reader are needed:
                    // GetRawRealTimeData uses the reader to get values and the provider to turn
                    // them into views.
                    if (firmwareSupportsRealTimeData == true && deviceSupportsRealTimeData == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// If <c>true</c> then <see cref="StartRealTimeData(CancellationToken)"/> can be called.
        /// </summary>
        public bool CanStartRealTimeData => IsRealTimeDataSupported && _fittingInstrument.CanCommunicateWithLiveInstrument;

        /// <summary>
        /// If <c>true</c> then real time data is currently running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (_isRunningLock)
                {
                    return _isRunning;
                }
            }
            set
            {
                // The event is raised after the lock is released so handlers that read IsRunning
                // or call Start or Stop cannot block on this lock.
                bool hasValueChanged = false;

                lock (_isRunningLock)
                {
                    // Reading IsRunning here takes the same lock again; this works because C#
                    // locks are reentrant on the same thread.
                    if (IsRunning != value)
                    {
                        _isRunning = value;
                        hasValueChanged = true;
                    }
                }

                if (hasValueChanged)
                {
                    RunningStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// If <c>true</c> then an exception occurred when running the real time data.
        /// </summary>
        public bool ExceptionOccurred => _hasExceptionOccurred;

        /// <summary>
        /// Occurs when <see cref="IsRunning"/> has changed.
        /// </summary>
        public event EventHandler RunningStateChanged;

        /// <summary>
        /// Occurs when real time data is available from the fitting instrument.
        /// </summary>
        public event EventHandler<RealTimeDataAvailableEventArgs> RealTimeDataAvailable;

        /// <summary>
        /// Starts the collection of real time data from the fitting instrument and gives a <see cref="IRealTimeDataAcousticView"/>
        /// for that real time data.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token that cancels the operation.</param>
        public void StartRealTimeData(CancellationToken cancellationToken)
        {
            // The check and the set below are separate lock acquisitions, so two concurrent
            // callers could both pass; callers are expected to start from one thread.
            if (!CanStartRealTimeData || IsRunning)
            {
                _logger.Debug($"Real time data not started in {nameof(RealTimeDataRunner)} for {_fittingInstrument.Side}.", null);
                return;
            }

            // Cleared before IsRunning is set so RunningStateChanged handlers never see the error
            // flag from an earlier run.
            _hasExceptionOccurred = false;
            IsRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();
            _logger.Info($"Real time data collection has been started on {_fittingInstrument.Side}.", null);

            // No need to await for this, as each operation will return when it is complete.
            #pragma warning disable CS4014
            Task.Run(async () => await InternalRunRealTimeDataAsync(_cancellationTokenSource.Token, cancellationToken));
            #pragma warning restore CS4014
        }

        /// <summary>
        /// Stops the collection of real time data from the fitting instrument.
        /// </summary>
        public void StopRealTimeData()
        {
            if (!IsRunning)
            {
                return;
            }

            // Only cancels; IsRunning becomes false later, when the background task reaches its
            // finally block, so callers must wait for RunningStateChanged to see the stop.
            _cancellationTokenSource?.Cancel();
        }

        private async Task InternalRunRealTimeDataAsync(CancellationToken localCancellationToken, CancellationToken masterCancellationToken)
        {
            // Either a local Stop or the caller's token ends the stream, and the linked source is
            // disposed whether the run ends normally or by exception.
            using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(localCancellationToken, masterCancellationToken))
            {
                try
                {
                    // Ensure async context by starting with a short delay
                    await Task.Delay(100, linkedTokenSource.Token).ConfigureAwait(false);

                    await GetRawRealTimeData(linkedTokenSource.Token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Cancellation is the normal way a run ends, so it is neither logged as an
                    // error nor flagged.
                    if (!(ex is OperationCanceledException) && !(ex is TaskCanceledException))
                    {
                        _logger.Error($"An error occurred while getting real time data on {_fittingInstrument.Side}.", ex);
                        _hasExceptionOccurred = true;
                    }
                }
                finally
                {
                    // This runs on the background thread; a StartRealTimeData call on another
                    // thread in between could see its new source disposed here, so Start depends
                    // on IsRunning still being true until this point.
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = null;
                    // Set last among the state changes, so RunningStateChanged handlers see the
                    // source already cleared and ExceptionOccurred already final.
                    IsRunning = false;
                    _logger.Info($"Real time data collection has stopped on {_fittingInstrument.Side}.", null);
                }
            }
        }

        private async Task GetRawRealTimeData(CancellationToken cancellation)
        {
            PRINOZO.Fitting.HearingAid.IHearingAidController hearingAidController = _fittingInstrument.MarketedHearingAidController.HearingAidController;
            PRINOZO.FCP.FirmwareServices.RealTimeData.IRealTimeDataStreamReader realtimeDataStreamReader = hearingAidController?.GetComponent<PRINOZO.FCP.FirmwareServices.RealTimeData.IRealTimeDataStreamReader>();
            PRINOZO.Fitting.Services.RealTime.IRealTimeDataAcousticViewProvider realTimeAcousticViewProvider = hearingAidController?.GetComponent<PRINOZO.Fitting.Services.RealTime.IRealTimeDataAcousticViewProvider>();

            // If the controller or the reader is null, .Value on the null result throws
            // InvalidOperationException; it is caught as an error in the caller.
            ConfiguredCancelableAsyncEnumerable<PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues>.Enumerator enumerator =
                (realtimeDataStreamReader?.GetRealTimeDataStreamAsync(cancellation).ConfigureAwait(false)).Value.GetAsyncEnumerator();
            try
            {
                while(await enumerator.MoveNextAsync())
                {
                    PRINOZO.Common.ComponentFramework.Data.DigitalInstrumentValues digitalValues = enumerator.Current;

                    // Null items from the stream are skipped rather than ending the run.
                    if (digitalValues != null)
                    {
                        // Coupler, formula and preset are read again for every sample, so changes
                        // made while streaming apply to the next view.
                        PRINOZO.Fitting.Services.RealTime.IRealTimeDataAcousticView acousticView =
                            realTimeAcousticViewProvider.CreateAcousticView
                            (
                                digitalValues,
                                _fittingInstrument.ModelAndTargetParameters.Coupler,
                                _fittingInstrument.ModelAndTargetParameters.FittingFormula,
                                _fittingInstrument.CurrentPresetIndex
                            );

                        // The event is raised on the background thread, so UI handlers must
                        // marshal to their own thread.
                        RealTimeDataAvailable?.Invoke(this, new RealTimeDataAvailableEventArgs(_fittingInstrument.Side, acousticView));
                    }
                }
            }
            finally
            {
                // Disposing the enumerator stops the device stream even when an exception or
                // cancellation ends the loop.
                await enumerator.DisposeAsync();
            }
        }
    }
}
