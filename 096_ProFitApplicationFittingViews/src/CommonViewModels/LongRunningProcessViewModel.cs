/*
 * Runs a long process on the included hearing-aid sides and reflects its state in one overall
 * ProgressViewModel plus one side view model per side. The Begin command first checks every
 * included side's connection, then calls the subclass's StartProcess and subscribes to the
 * runner's per-side status and progress events, copying their values into SideInfo and Progress.
 * While active, PropertyChanged from both side view models makes the commands recheck their
 * availability and raises change notifications for the aggregate properties. Once every included
 * side has finished, CompleteProcessRunner is queued through BeginInvoke; it unsubscribes, drops
 * the runner, sets the final progress and calls OnProcessComplete. Both SideInfo entries must be
 * filled before SetActive runs.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Shell;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public abstract class LongRunningProcessViewModel<TSideInfoViewModel> : BinauralFittingViewModel, ILongRunningProcessViewModel
        where TSideInfoViewModel : LongRunningProcessSideInfoViewModel
    {
        /// <summary>
        /// True only while ExecuteBegin awaits the connection check, so Begin cannot be started a
        /// second time during that wait.
        /// </summary>
        private bool _startingProcessRunner;

        public abstract string Caption { get; }
        protected abstract ILongRunningProcessRunner StartProcess();
        protected IBeginInvoke BeginInvoke { get; }

        /// <summary>
        /// Indexed by side; subclasses fill both entries, and the Left/Right properties read them.
        /// </summary>
        protected Pair<TSideInfoViewModel> SideInfo { get; } = new Pair<TSideInfoViewModel>();

        protected LongRunningProcessViewModel(IFittingViewModelContext context, ICanAccessTaskbar canAccessTaskbar, IBeginInvoke beginInvoke, TaskbarItemInfo taskBarItemInfo)
            : base(context)
        {
            BeginInvoke = beginInvoke;

            Progress = new ProgressViewModel(taskBarItemInfo, canAccessTaskbar);
            BeginCommand = new DelegateCommand(ExecuteBegin, CanExecuteBegin);
            CloseCommand = new DelegateCommand(ExecuteClose, CanExecuteClose);
        }

        public ProgressViewModel Progress { get; }
        public DelegateCommand BeginCommand { get; }
        public DelegateCommand CloseCommand { get; }
        public event EventHandler CloseCommandExecuted;

        public TSideInfoViewModel LeftSideInfo
        {
            get { return SideInfo[FittingSide.Left]; }
        }
        public TSideInfoViewModel RightSideInfo
        {
            get { return SideInfo[FittingSide.Right]; }
        }

        public virtual string BeginCaption
        {
            get { return Caption; }
        }

        public FittingSide SideIncluded
        {
            // Comes from which side view models report IsSideIncluded, so it changes whenever a
            // side's inclusion changes.
            get { return SideInfo.GetTrueSide(si => si.IsSideIncluded); }
        }

        public bool IsComplete
        {
            get
            {
                // With no side included this is false, so an empty selection never counts as
                // complete.
                return SideIncluded != FittingSide.None
                    && SideInfo.ViewFrom(SideIncluded).All(si => si.State.HasFinished());
            }
        }

        public bool IsDisconnected
        {
            // Only included sides count; a disconnected side that is not included does not block
            // Begin.
            get { return SideInfo.ViewFrom(SideIncluded).Any(si => si.IsDisconnected); }
        }

        public bool IsInProgress
        {
            get { return SideInfo.ViewFrom(SideIncluded).Any(si => si.State.InProgress()); }
        }

        public bool Succeeded
        {
            get
            {
                // Every included side must have reached CompletedSuccessfully; one side that
                // finished in any other state makes this false.
                return SideIncluded != FittingSide.None
                    && SideInfo.ViewFrom(SideIncluded).All(si => si.State == LongRunningProcessState.CompletedSuccessfully);
            }
        }

        /// <summary>
        /// Set when the process starts and cleared in CompleteProcessRunner; while it is set, Begin
        /// stays disabled.
        /// </summary>
        private ILongRunningProcessRunner ProcessRunner { get; set; }

        #region Overrides

        protected override void SetActive()
        {
            // Clears the value and status text left over from an earlier run each time the view
            // becomes active.
            Progress.Reset();

            LeftSideInfo.PropertyChanged += SideInfo_PropertyChanged;
            RightSideInfo.PropertyChanged += SideInfo_PropertyChanged;

            base.SetActive();
        }

        protected override void SetInactive()
        {
            LeftSideInfo.PropertyChanged -= SideInfo_PropertyChanged;
            RightSideInfo.PropertyChanged -= SideInfo_PropertyChanged;

            base.SetInactive();
        }

        #endregion

        #region Command handlers

        private bool CanExecuteClose(object parameter)
        {
            // Closing is blocked only while some included side is still running.
            return SideIncluded == FittingSide.None || !IsInProgress;
        }

        private void ExecuteClose(object parameter)
        {
            Progress.Reset();
            CloseCommandExecuted?.Invoke(this, new EventArgs());
        }

        private bool CanExecuteBegin(object parameter)
        {
            // Begin needs at least one included side, no runner, no finished result, no
            // disconnected side and no start already underway.
            return SideIncluded != FittingSide.None
                && ProcessRunner == null
                && !IsComplete
                && !IsDisconnected
                && !_startingProcessRunner;
        }

        private async void ExecuteBegin(object parameter)
        {
            ApplicationCursorManager.SetCursor(CursorType.LongTask);
            _startingProcessRunner = true;
            // Raised at once so the button disables before the await yields to the UI.
            BeginCommand.FireCanExecuteChanged();
            try
            {
                if (!await AreAllIncludedSidesConnected())
                {
                    // On this early exit the cursor is restored here; after a successful start it
                    // stays busy until CompleteProcessRunner restores it.
                    ApplicationCursorManager.RestoreFromCursor(CursorType.LongTask);
                    return;
                }

                ProcessRunner = StartProcess();
                // The handlers are attached before the current values are copied below, so a
                // change made by the runner after this point is not lost.
                ProcessRunner.ProgressPercent.AnyValueChanged += ProgressPercent_AnyValueChanged;
                ProcessRunner.Status.SideValueChanged += ProcessStatus_ValueChanged;

                foreach (PRINOZO.Common.ComponentFramework.Data.Side dormerex2Side in SideIncluded.GetSingleDormerex2SideIterator())
                {
                    // Seeds each included side with the runner's current status and percentage,
                    // since the events only report later changes.
                    SideInfo[dormerex2Side].State = ProcessRunner.Status[dormerex2Side];
                    SideInfo[dormerex2Side].Progress.Value = ProcessRunner.ProgressPercent[dormerex2Side];
                }

                Progress.Value = ProcessRunner.ProgressPercent.Binaural;

                // The copied statuses may already all be final, so completion is queued here as
                // well.
                if (IsComplete)
                {
                    BeginInvoke.BeginInvoke(new Action(CompleteProcessRunner));
                }
            }
            finally
            {
                _startingProcessRunner = false;
                BeginCommand.FireCanExecuteChanged();
            }
        }

        private async Task<bool> AreAllIncludedSidesConnected()
        {
            bool areAnySidesDisconnected = false;
            List<Task> verificationTasks = new List<Task>();

            // One check per included instrument, started without waiting, so the sides are
            // verified concurrently.
            foreach (var instrument in Instruments.ViewFrom(SideIncluded))
            {
                verificationTasks.Add(checkConnection(instrument));
            }

            await Task.WhenAll(verificationTasks);

            async Task checkConnection(IFittingInstrument fi)
            {
                // A failed check on any side sets the shared flag; the method returns false if
                // even one side is not connected.
                if (!await fi.SideCommServices.
                             GetInterface<IFittingInstrumentConnectionStatusServices>().
                             VerifyHearingAidIsConnectedInLiveFittingAsync())
                {
                    areAnySidesDisconnected = true;
                }
            }

            return !areAnySidesDisconnected;
        }

        #endregion

        protected virtual void OnProcessComplete()
        {
        }

        private void SideInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BeginCommand.FireCanExecuteChanged();
            CloseCommand.FireCanExecuteChanged();
            if (e.PropertyName == nameof(LongRunningProcessSideInfoViewModel.State))
            {
                OnPropertyChanged(nameof(IsComplete));
                OnPropertyChanged(nameof(IsInProgress));
                OnPropertyChanged(nameof(Succeeded));
            }
            else if (e.PropertyName == nameof(LongRunningProcessSideInfoViewModel.IsSideIncluded))
            {
                OnPropertyChanged(nameof(SideIncluded));
            }
            else if (e.PropertyName == nameof(LongRunningProcessSideInfoViewModel.IsDisconnected))
            {
                OnPropertyChanged(nameof(IsDisconnected));
            }
        }

        private void ProcessStatus_ValueChanged(object sender, SingleSideValueChangedEventArgs<LongRunningProcessState> e)
        {
            // Status for a side outside the current selection is ignored.
            if (!SideIncluded.IsSideIncluded(e.Side))
            {
                return;
            }

            SideInfo[e.Side].State = e.NewValue;

            // Completion may be queued several times; CompleteProcessRunner does nothing once
            // ProcessRunner is null, so later calls have no effect.
            if (IsComplete)
            {
                BeginInvoke.BeginInvoke(new Action(CompleteProcessRunner));
            }

            BasicLogManager.GetLogger(GetType()).Info($"{e.Side} Status: {e.NewValue}");
        }

        private void CompleteProcessRunner()
        {
            if (ProcessRunner != null)
            {
                ProcessRunner.ProgressPercent.AnyValueChanged -= ProgressPercent_AnyValueChanged;
                ProcessRunner.Status.SideValueChanged -= ProcessStatus_ValueChanged;
                ProcessRunner = null;
                // 100 on success, otherwise 0; setting 0 also clears the taskbar progress state
                // through ProgressViewModel.Value.
                Progress.Value = Succeeded ? 100 : 0;
                OnProcessComplete();
                ApplicationCursorManager.RestoreFromCursor(CursorType.LongTask);
            }
        }

        private void ProgressPercent_AnyValueChanged(object sender, FittingSideValueChangedEventArgs<int> e)
        {
            // The binaural value drives the overall bar; a per-side value goes to that side's own
            // bar.
            if (e.Side == FittingSide.Binaural)
            {
                Progress.Value = e.NewValue;
            }
            else
            {
                SideInfo[e.Side].Progress.Value = e.NewValue;
            }

            BasicLogManager.GetLogger(GetType()).Info($"{e.Side} Progress: {e.NewValue}%");
        }

        #region ILongRunningProcessViewModel implementation

        bool ILongRunningProcessViewModel.IsActive
        {
            // The explicit interface member forwards to the base IsActive, which drives SetActive
            // and SetInactive.
            get { return base.IsActive; }
            set { base.IsActive = value; }
        }

        #endregion
    }
}
