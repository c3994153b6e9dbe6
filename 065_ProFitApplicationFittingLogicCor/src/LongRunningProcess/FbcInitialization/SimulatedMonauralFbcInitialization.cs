/*
 * Simulates feedback-cancellation initialization for a simulated instrument. It resets the fake
 * max-stable-gain state, then emits the same progress ids a device run would, pausing one second
 * between steps. Finally it writes gains produced by the settings provider and marks the feedback
 * canceller initialized, unless the target result is NoFeedbackMeasured. Binaural pairing is
 * ignored, CanExecute always returns true, and any failure during the run sets Failed before the
 * exception propagates.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.Common.Extensions.System;

#endregion

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class SimulatedMonauralFbcInitialization : IMonauralFbcInitialization, IMonauralLongRunningProcess
    {
        private readonly IBasicLog _logger;
        private readonly SimulatedMonauralFbcSettingsProvider _settings;
        private int _progressPercent;
        private CancellationTokenSource CancellationTokenSource { get; set; } = new();
        private IFittingInstrument _simulatedInstrument;
        private LongRunningProcessState _status;

        public SimulatedMonauralFbcInitialization(IFittingInstrument simulatedInstrument, SimulatedMonauralFbcSettingsProvider settings)
        {
            // Only instruments chosen from simulation are accepted. Any other source throws before
            // any state is stored, because the run writes gain and FBC parameters directly.
            if (simulatedInstrument.Source != FittingInstrumentSource.ChosenFromSimulation)
            {
                throw new ArgumentException("Instrument provided MUST be simulated. This process will update parameters " +
                                            "erroneously otherwise.", nameof(simulatedInstrument));
            }

            _simulatedInstrument = simulatedInstrument.ThrowIfNull(nameof(simulatedInstrument));
            _settings = settings.ThrowIfNull(nameof(settings));
           
            _logger = BasicLogManager.GetLogger(GetType());
        }

        public event EventHandler<MonauralFbcProgress> ProgressUpdated;

        public async Task BeginAsync()
        {
            try
            {
                // Any exception from the simulated run sets Status to Failed and is then rethrown
                // unchanged.
                await InnerExecuteAsync();
            }
            catch (Exception)
            {
                Status = LongRunningProcessState.Failed;
                throw;
            }
        }

        public bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Each side runs independently, so the other side is not stored.
        /// </summary>
        public void EnableBinauralExecution(IMonauralFbcInitialization otherSide)
        {
            // no-op
        }

        private async Task InnerExecuteAsync()
        {
            // A new fake provider is wrapped around the virtual hearing aid on every run.
            var fakeGainProvider = new FakeDigitalMaxStableGainDataProvider(_simulatedInstrument.VirtualHearingAid);

            // Clears the previous max stable gain and FBC state before anything is reported, so a
            // failed run does not leave old results looking current.
            fakeGainProvider.ResetMaxStableGainAndFbcState();
            // A fresh source is created for each run.
            CancellationTokenSource = new CancellationTokenSource();
            Status = LongRunningProcessState.Running;
            // InProgress comes first, then the four steps in the same order a device run reports
            // them. InitializingAid is not sent.
            ProgressUpdated?.Invoke(this, new MonauralFbcProgress(_simulatedInstrument.Side, MonauralFbcProgressId.InProgress));

            ProgressUpdated?.Invoke(this,
                new MonauralFbcProgress(_simulatedInstrument.Side, MonauralFbcProgressId.PerformingFBCInitialization));
            // The fixed one-second delays give listeners time to show each step, so a run takes
            // about three seconds.
            await Task.Delay(1000);
            ProgressUpdated?.Invoke(this,
                new MonauralFbcProgress(_simulatedInstrument.Side, MonauralFbcProgressId.ReadingFBCInitResults));
            await Task.Delay(1000);
            ProgressUpdated?.Invoke(this,
                new MonauralFbcProgress(_simulatedInstrument.Side, MonauralFbcProgressId.GeneratingFBCInitFilter));
            await Task.Delay(1000);
            ProgressUpdated?.Invoke(this,
                new MonauralFbcProgress(_simulatedInstrument.Side, MonauralFbcProgressId.SavingFBCInitFilter));

            // Passes the method itself rather than a spectrum, so the settings provider computes
            // the gain for a MaxStableGainType when the fake provider invokes it.
            fakeGainProvider.SetMaxStableGain(_settings.GetTargetGainSpectrum);
            // The canceller is marked initialized for every target result except
            // NoFeedbackMeasured.
            fakeGainProvider.InitializeFbc(_settings.TargetResultType != SimulatedTalnomexResultType.NoFeedbackMeasured);

            Status = LongRunningProcessState.CompletedSuccessfully;
        }

        #region IProgressReporter + IStatusReporter Members

        public event EventHandler<int> ProgressChanged;
        public event EventHandler<LongRunningProcessState> StatusChanged;

        /// <summary>
        /// Always advertised as cancellable, unlike the device version.
        /// </summary>
        public bool CanCancel => true;

        public bool CanPause => false;

        public int ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    ProgressChanged?.Invoke(this, _progressPercent);
                }
            }
        }

        public LongRunningProcessState Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    StatusChanged?.Invoke(this, _status);
                }
            }
        }

        #endregion

        #region IMonauralLongRunningProcess Members

        /// <summary>
        /// Waits half a second, signals the current source and always returns true.
        /// </summary>
        public async Task<bool> CancelAsync(CancellationReason reason = CancellationReason.CancelledByUser)
        {
            await Task.Delay(500);
            CancellationTokenSource.Cancel();
            return true;
        }

        public Task<bool> PauseAsync()
        {
            throw new InvalidOperationException();
        }

        public Task<bool> ResumeAsync()
        {
            throw new InvalidOperationException();
        }

        #endregion
    }
}
