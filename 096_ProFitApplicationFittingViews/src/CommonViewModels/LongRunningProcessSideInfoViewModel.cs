using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Text;
using System.Windows.Shell;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    /// <summary>
    /// Per-side view model for a long-running process. Once State has finished, both State and
    /// IsDisconnected freeze, so the final result stays on screen until the view closes.
    /// </summary>
    public abstract class LongRunningProcessSideInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Guards the state transition and the start-time/duration bookkeeping; OnStarted and
        /// OnCompleted run outside the lock.
        /// </summary>
        private object _stateLock = new object();

        private bool _isDisconnected;
        private LongRunningProcessState _state;
        private DateTime? _startTime;

        public IFittingInstrument Instrument { get; }
        public ProgressViewModel Progress { get; }
        protected IBeginInvoke BeginInvoke { get; }

        protected LongRunningProcessSideInfoViewModel(IFittingInstrument instrument,
                                                      IFittingViewModelContext context,
                                                      IBeginInvoke beginInvoke,
                                                      TaskbarItemInfo taskBarItemInfo)
            : base(context.IsActiveService)
        {
            Instrument = instrument;
            Side = Instrument.Side;
            BeginInvoke = beginInvoke;
            // Side progress gets no taskbar service, so it never drives the taskbar; only the
            // binaural ProgressViewModel does.
            Progress = new ProgressViewModel(taskBarItemInfo, null);
        }

        public Side Side { get; }
        public virtual bool IsSideSupported
        {
            get { return Instrument.MarketedHearingAidController != null; }
        }
        public virtual bool IsSideIncluded
        {
            get { return IsSideSupported; }
        }

        public bool IsDisconnected
        {
            get { return _isDisconnected; }
            set
            {
                // We only want the status to be disconnected if we don't already have
                // some definitive status to display to the user. This is to handle
                // the case where they remove the power connector while the aid is in
                // the middle of an update or programming session. The best thing we can
                // do here is stop watching connection status and display the results of
                // the finished operation until the user closes this screen.
                if (State.HasFinished())
                {
                    return;
                }

                // Status text is only rebuilt on a real change, so repeated connection events with
                // the same status do nothing.
                if (SetProperty(ref _isDisconnected, value))
                {
                    UpdateStatusText();
                }
            }
        }

        public LongRunningProcessState State
        {
            get { return _state; }
            set
            {
                // We only want the status to be disconnected if we don't already have
                // some definitive status to display to the user. This is to handle
                // the case where they remove the power connector while the aid is in
                // the middle of an update or programming session. The best thing we can
                // do here is stop watching connection status and display the results of
                // the finished operation until the user closes this screen.
                if (State.HasFinished())
                {
                    return;
                }

                bool started = false;
                bool completed = false;
                bool isChanged = false;

                lock (_stateLock)
                {
                    if (SetProperty(ref _state, value))
                    {
                        isChanged = true;
                        // Entering Started records the start time; a later finished state turns it
                        // into Duration in whole seconds, e.g. 92.6 s becomes 93.
                        if (State == LongRunningProcessState.Started)
                        {
                            _startTime = DateTime.Now;
                            started = true;
                        }
                        else if (State.HasFinished() && _startTime != null)
                        {
                            Duration = Convert.ToInt32(DateTime.Now.Subtract(_startTime.Value).TotalSeconds);
                            _startTime = null;
                            completed = true;
                            if (State == LongRunningProcessState.CompletedSuccessfully)
                            {
                                // Forces the bar full on success even if the last reported
                                // percentage was below 100.
                                Progress.Value = 100;
                            }
                        }

                        // Called inside the lock so the text always matches the state just set.
                        UpdateStatusText();
                    }
                }

                // The flags are captured under the lock so the callbacks run after it is released
                // and cannot re-enter it.
                if (isChanged && started)
                {
                    // Dispatch this to avoid occasional races caused by events
                    // that other classes subscribe to which cause cascading changes
                    if (BeginInvoke.InvokeRequired)
                    {
                        BeginInvoke.BeginInvoke(new Action(() => OnStarted()));
                    }
                    else
                    {
                        OnStarted();
                    }
                }
                else if (isChanged && completed)
                {
                    // Dispatch this to avoid occasional races caused by events
                    // that other classes subscribe to which cause cascading changes
                    if (BeginInvoke.InvokeRequired)
                    {
                        BeginInvoke.BeginInvoke(new Action(() => OnCompleted()));
                    }
                    else
                    {
                        OnCompleted();
                    }
                }
            }
        }

        public int Duration { get; private set; }

        protected void UpdateStatusText()
        {
            // Disconnection wins over the normal state text only while not started or in progress;
            // otherwise the regular state text is shown.
            if (IsDisconnected)
            {
                if (State.InProgress())
                {
                    Progress.StatusText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Aid_Disconnected_During_Firmware_Update);
                    return;
                }
                else if (State == LongRunningProcessState.NotStarted)
                {
                    Progress.StatusText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Aid_Disconnected_Before_Firmware_Update);
                    return;
                }
            }

            Progress.StatusText = GetStatusText();
        }

        /// <summary>
        /// Only NotStarted and CompletedSuccessfully are handled here; any other state throws
        /// unless a derived class overrides this.
        /// </summary>
        protected virtual string GetStatusText()
        {
            switch (State)
            {
                case LongRunningProcessState.NotStarted:
                    return string.Empty;

                case LongRunningProcessState.CompletedSuccessfully:
                    return UITranslator.GetString(Side == Side.Left
                                                  ? ProFitStringEnums.ProFitStringKeys.LongRunningProcess_SideInfoCompletedSuccessfullyLeft
                                                  : ProFitStringEnums.ProFitStringKeys.LongRunningProcess_SideInfoCompletedSuccessfullyRight);

                default:
                    throw new NotImplementedException();
            }
        }

        protected override void SetActive()
        {
            // Connection status is only watched while the view is active, and the handler is
            // removed in SetInactive to avoid leaking the subscription.
            Instrument.InstrumentConnectionStatusChanged += HandleInstrumentConnectionStatusChanged;

            base.SetActive();
        }

        protected override void SetInactive()
        {
            Instrument.InstrumentConnectionStatusChanged -= HandleInstrumentConnectionStatusChanged;

            base.SetInactive();
        }

        protected virtual void HandleInstrumentConnectionStatusChanged(object sender, InstrumentConnectionStatusEventArgs e)
        {
            // Any status other than Connected counts as disconnected.
            IsDisconnected = e.NewStatus != InstrumentConnectionStatus.Connected;
        }

        protected virtual void OnStarted()
        {
        }

        protected virtual void OnCompleted()
        {
        }
    }
}
