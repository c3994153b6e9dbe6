/*
 * Drives a self-check screen that captures a baseline and runs diagnostics on the left and right
 * fitting instruments, then shows and uploads the per-side results. SetActive subscribes to side
 * changes, to connection-status changes and to the initiation events of the baseline and test
 * command managers. SetInactive removes those subscriptions. The two commands either start a
 * routine through SelfCheckManager or cancel the one running. Each started executor has its
 * progress, completion and exception events hooked and a UI blocking context stored under it. On
 * completion the hooks and context are released, a session note is recorded and the result rows
 * are rebuilt from each side's self-check service, with an upload only after a completed routine.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;

namespace ProFit.Application.FittingViews.SelfCheck;

[Export]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class SelfCheckViewModel : BinauralFittingViewModel
{
	/// <summary>
	/// Set just before a baseline begins and cleared by the completion handler, which reads it to
	/// pick the ready text; the error message also reads it to name the routine.
	/// </summary>
	private bool _wasBaselineRun = false;
	/// <summary>
	/// Raised only by the completion handler, so result rows rebuilt on activation are not
	/// uploaded; CreateResults clears it after uploading once.
	/// </summary>
	private bool _shouldUploadResults = false;

	private string _instructionText;
	private string _rightCompletionInfo;
	private string _leftCompletionInfo;

	private DelegateCommand _runSetBaselineCommand;
	private DelegateCommand _runSelfCheckCommand;

	/// <summary>
	/// One blocking context per executor, added when its command starts and removed and disposed
	/// when it completes.
	/// </summary>
	private ConcurrentDictionary<FeatureCommandExecutor, IDisposable> _featureCommandUIBlockingContexts = new ConcurrentDictionary<FeatureCommandExecutor, IDisposable>();

	/// <summary>
	/// Resolved through the application singleton on every access rather than cached.
	/// </summary>
	private static ICloudDataService CloudDataService => AppController.Instance.CloudServiceManager.DataService;

	public ObservableCollection<SelfCheckResult> SelfCheckResults { get; } = new ObservableCollection<SelfCheckResult>();

	/// <summary>
	/// Must be assigned before activation, because SetActive, the button texts and both CanExecute
	/// checks dereference it without a null check.
	/// </summary>
	public SelfDiagnosisManager SelfCheckManager { get; set; }

	public string InstructionText
	{
		get => _instructionText;
		private set => SetProperty(ref _instructionText, value, nameof (InstructionText));
	}

	public string RightCompletionInfo
	{
		get => _rightCompletionInfo;
		set => SetProperty(ref _rightCompletionInfo, value, nameof (RightCompletionInfo));
	}

	public string LeftCompletionInfo
	{
		get => _leftCompletionInfo;
		set => SetProperty(ref _leftCompletionInfo, value, nameof (LeftCompletionInfo));
	}

	public ICommand RunSetBaselineCommand
	{
		// Created lazily on first access, so the backing field stays null until the view binds it;
		// SetActive and FittingConnectionChanged use null-conditional calls for that reason.
		get => (ICommand) this._runSetBaselineCommand ?? (ICommand) (this._runSetBaselineCommand = new DelegateCommand((Action<object>) (p => this.ExecuteRunSetBaseline(p)), (Func<object, bool>) (p => this.CanExecuteRunSetBaseline(p))));
	}

	public ICommand RunSelfCheckCommand
	{
		get => (ICommand) this._runSelfCheckCommand ?? (ICommand) (this._runSelfCheckCommand = new DelegateCommand((Action<object>) (p => this.ExecuteRunSelfCheck(p)), (Func<object, bool>) (p => this.CanExecuteRunSelfCheck(p))));
	}

	/// <summary>
	/// The same button starts or cancels the baseline routine; the text has no backing field, so
	/// the initiation and completion handlers raise its change notification by name.
	/// </summary>
	public string RunSetBaselineButtonText
	{
		get
		{
			if (!this.SelfCheckManager.BaselineCommandManager.InProgress)
				return UITranslator.GetString(ProFitStringKeys.SETBASELINE_BUTTON);
			return UITranslator.GetString(ProFitStringKeys.CANCEL_BUTTON);
		}
	}

	public string RunSelfCheckButtonText
	{
		get
		{
			if (!this.SelfCheckManager.TestCommandManager.InProgress)
				return UITranslator.GetString(ProFitStringKeys.DIAGNOSTICS_BUTTON);
			return UITranslator.GetString(ProFitStringKeys.CANCEL_BUTTON);
		}
	}

	public bool IsBaselineSet => this.SelfCheckManager.HasBaseline(this.CurrentSide);

	public bool CanRunBaseline
	{
		// A side whose self-check service is null counts as not supporting a baseline; the
		// per-side answers are combined through Either.
		get => this.Instruments.Either((SideConverter<IFittingInstrument, bool>) ((i, s) => i.SelfDiagnosisSideManager.SelfCheckService?.IsBaselineSupported ?? false));
	}

	public bool IsBaselineInProgress => this.SelfCheckManager.BaselineCommandManager.InProgress;

	/// <summary>
	/// Raised with true when a routine starts and with false when it completes.
	/// </summary>
	public event EventHandler<SelfCheckRoutineIsRunningChangedEventArgs> SelfCheckRoutineIsRunningChanged;

	[ImportingConstructor]
	public SelfCheckViewModel(IFittingViewModelContext context) : base(context)
	{
	}

	/// <summary>
	/// Resets the instruction and completion texts before subscribing. It then re-queries both
	/// commands, because connection or side state may have changed while the view was inactive. The
	/// result rows are rebuilt last so they reflect the current services.
	/// </summary>
	protected override void SetActive()
	{
		base.SetActive();
		this.SetInitialInstructionText();
		this.RightCompletionInfo = (string) null;
		this.LeftCompletionInfo = (string) null;
		this.SideChanged += new EventHandler(this.SelfCheckViewModel_SideChanged);
		// Both managers share one handler; the sender tells which executor started.
		this.SelfCheckManager.BaselineCommandManager.FeatureCommandInitiated += new EventHandler<SideEventArgs>(this.SelfCheckManager_FeatureCommandInitiated);
		this.SelfCheckManager.TestCommandManager.FeatureCommandInitiated += new EventHandler<SideEventArgs>(this.SelfCheckManager_FeatureCommandInitiated);
		this._runSetBaselineCommand?.FireCanExecuteChanged();
		this._runSelfCheckCommand?.FireCanExecuteChanged();
		((IFittingInstrument) this.LeftFI).SideCommServices.GetInterface<ProFit.Framework.Communications.FittingInterfacesAndTypes.ISideConnectionStatusServices>().FittingConnectionStatusChanged += new EventHandler<FittingConnectionStatusEventArgs>(this.FittingConnectionChanged);
		((IFittingInstrument) this.RightFI).SideCommServices.GetInterface<ProFit.Framework.Communications.FittingInterfacesAndTypes.ISideConnectionStatusServices>().FittingConnectionStatusChanged += new EventHandler<FittingConnectionStatusEventArgs>(this.FittingConnectionChanged);
		this.RefreshSelfCheckResults();
	}

	/// <summary>
	/// Mirrors SetActive, removing the same handlers before the base class deactivates.
	/// </summary>
	protected override void SetInactive()
	{
		this.SelfCheckManager.BaselineCommandManager.FeatureCommandInitiated -= new EventHandler<SideEventArgs>(this.SelfCheckManager_FeatureCommandInitiated);
		this.SelfCheckManager.TestCommandManager.FeatureCommandInitiated -= new EventHandler<SideEventArgs>(this.SelfCheckManager_FeatureCommandInitiated);
		this.SideChanged -= new EventHandler(this.SelfCheckViewModel_SideChanged);
		((IFittingInstrument) this.LeftFI).SideCommServices.GetInterface<ProFit.Framework.Communications.FittingInterfacesAndTypes.ISideConnectionStatusServices>().FittingConnectionStatusChanged -= new EventHandler<FittingConnectionStatusEventArgs>(this.FittingConnectionChanged);
		((IFittingInstrument) this.RightFI).SideCommServices.GetInterface<ProFit.Framework.Communications.FittingInterfacesAndTypes.ISideConnectionStatusServices>().FittingConnectionStatusChanged -= new EventHandler<FittingConnectionStatusEventArgs>(this.FittingConnectionChanged);
		base.SetInactive();
	}

	/// <summary>
	/// Toggles between running and cancelling. A new baseline asks for confirmation only when the
	/// current side already has one; answering No returns before the flag is set, the routine
	/// starts or tracking is recorded.
	/// </summary>
	private void ExecuteRunSetBaseline(object parameter)
	{
		if (this.SelfCheckManager.BaselineCommandManager.InProgress)
		{
			this.SelfCheckManager.BaselineCommandManager.Cancel();
		}
		else
		{
			SelfCheckData data = new SelfCheckData()
			{
				RunFrom = "Patient Tools",
				Routine = "Set Baseline"
			};
			// Both sides' baseline state is passed so the warning can name the side or sides that
			// would be overwritten.
			if (this.SelfCheckManager.HasBaseline(this.CurrentSide) && SimpleCustomWpfMessageBox.Show(SelfCheckViewModel.CreateMessage(this.CurrentSide, this.SelfCheckManager.HasBaseline(FittingSide.Right), this.SelfCheckManager.HasBaseline(FittingSide.Left)), UITranslator.GetString(ProFitStringKeys.SETBASELINE_TITLE), MessageBoxButtons.YesNo, CustomMessageBoxIcon.Warning, "", (ITopMostDialogOwner) null) == CustomMessageBoxResult.No)
				return;
			// Set before Begin so the completion handler shows the baseline-ready text instead of
			// the diagnostics-complete text.
			this._wasBaselineRun = true;
			this.SelfCheckManager.BaselineCommandManager.Begin(this.CurrentSide);
			TrackData.TrackSelfCheck(data);
		}
	}

	private bool CanExecuteRunSetBaseline(object parameter)
	{
		// Disabled while a diagnostic runs, during remote fitting, or when the manager finds no
		// valid side for the current side. It is not disabled by its own manager's progress, so
		// the button stays usable for cancelling.
		return !this.SelfCheckManager.TestCommandManager.InProgress && !this.IsRemoteFitting && this.SelfCheckManager.BaselineCommandManager.DetermineValidSideForFeature(this.CurrentSide) != FittingSide.None;
	}

	/// <summary>
	/// Same toggle as the baseline command, but with no overwrite confirmation, and it leaves
	/// _wasBaselineRun untouched.
	/// </summary>
	private void ExecuteRunSelfCheck(object parameter)
	{
		if (this.SelfCheckManager.TestCommandManager.InProgress)
		{
			this.SelfCheckManager.TestCommandManager.Cancel();
		}
		else
		{
			SelfCheckData data = new SelfCheckData();
			data.RunFrom = "Patient Tools";
			data.Routine = "Run Diagnostic";
			this.SelfCheckManager.TestCommandManager.Begin(this.CurrentSide);
			TrackData.TrackSelfCheck(data);
		}
	}

	private bool CanExecuteRunSelfCheck(object parameter)
	{
		// Mirror of CanExecuteRunSetBaseline with the two managers swapped.
		return !this.SelfCheckManager.BaselineCommandManager.InProgress && !this.IsRemoteFitting && this.SelfCheckManager.TestCommandManager.DetermineValidSideForFeature(this.CurrentSide) != FittingSide.None;
	}

	/// <summary>
	/// A connection change can alter which side is valid for a feature, so both commands
	/// re-evaluate.
	/// </summary>
	private void FittingConnectionChanged(object sender, FittingConnectionStatusEventArgs e)
	{
		this._runSetBaselineCommand?.FireCanExecuteChanged();
		this._runSelfCheckCommand?.FireCanExecuteChanged();
	}

	/// <summary>
	/// Runs when either manager starts an executor. It clears the previous completion texts,
	/// refreshes the button texts and running state, and attaches to that executor's events until
	/// completion detaches them.
	/// </summary>
	private void SelfCheckManager_FeatureCommandInitiated(object sender, SideEventArgs e)
	{
		this.RightCompletionInfo = (string) null;
		this.LeftCompletionInfo = (string) null;
		this.OnPropertyChanged("RunSelfCheckButtonText");
		this.OnPropertyChanged("RunSetBaselineButtonText");
		this.OnPropertyChanged("IsBaselineInProgress");
		this.FireSelfCheckRoutineIsRunningChanged(true);
		this._runSetBaselineCommand.FireCanExecuteChanged();
		this._runSelfCheckCommand.FireCanExecuteChanged();
		FeatureCommandExecutor featureCommandExecutor = sender as FeatureCommandExecutor;
		featureCommandExecutor.FeatureCommandProgress += new FeatureCommandProgressEventHandler(this.SelfCheckManager_FeatureCommandProgress);
		featureCommandExecutor.FeatureCommandCompleted += new EventHandler<FeatureCommandCompletedEventArgs>(this.SelfCheckManager_FeatureCommandCompleted);
		featureCommandExecutor.UnexpectedExceptionEaten += new UnexpectedExceptionEatenEventHandler(this.SelfCheckManager_UnexpectedExceptionEaten);
		// Held for the whole routine and released in SelfCheckManager_FeatureCommandCompleted.
		this._featureCommandUIBlockingContexts[featureCommandExecutor] = this.ViewModelContext.NavigationServices.AcquireUIBlockingContext(UIActionCategory.FittingPatientTools, (IButtonViewModel) null);
	}

	private void SelfCheckManager_FeatureCommandProgress(object sender, FeatureCommandProgressArgs e)
	{
		// Progress descriptions replace the instruction text until completion sets the final
		// message.
		this.InstructionText = e.ProgressDescription;
	}

	/// <summary>
	/// The error dialog appears only when every instrument in Instruments reports it is connected
	/// and in fitting; if any one is not, the message is skipped. Both commands are re-queried
	/// either way.
	/// </summary>
	private void SelfCheckManager_UnexpectedExceptionEaten(object sender, UnexpectedExceptionEatenEventArgs e)
	{
		bool flag = true;
		foreach (IFittingInstrument fittingInstrument in (IEnumerable<IFittingInstrument>) this.Instruments)
		{
			if (!fittingInstrument.SideCommServices.GetInterface<ProFit.Framework.Communications.FittingInterfacesAndTypes.ISideConnectionStatusServices>().IsInstrumentConnectedAndInFitting)
				flag = false;
		}
		if (flag)
			this.ShowUnexpectedErrorMessage();
		this._runSetBaselineCommand.FireCanExecuteChanged();
		this._runSelfCheckCommand.FireCanExecuteChanged();
	}

	/// <summary>
	/// Detaches from the executor, sets the final instruction text and resets the baseline flag. It
	/// then notifies the UI, rebuilds and uploads results, fills the per-side completion texts,
	/// records a session note and releases the blocking context.
	/// </summary>
	private void SelfCheckManager_FeatureCommandCompleted(
		object sender,
		FeatureCommandCompletedEventArgs e)
	{
		FeatureCommandExecutor featureCommandExecutor = sender as FeatureCommandExecutor;
		featureCommandExecutor.FeatureCommandProgress -= new FeatureCommandProgressEventHandler(this.SelfCheckManager_FeatureCommandProgress);
		featureCommandExecutor.FeatureCommandCompleted -= new EventHandler<FeatureCommandCompletedEventArgs>(this.SelfCheckManager_FeatureCommandCompleted);
		featureCommandExecutor.UnexpectedExceptionEaten -= new UnexpectedExceptionEatenEventHandler(this.SelfCheckManager_UnexpectedExceptionEaten);
		this.InstructionText = UITranslator.GetString(this._wasBaselineRun ? ProFitStringKeys.SETBASELINE_READY : ProFitStringKeys.NOTE_SELF_CHECK_COMPLETE);
		this._wasBaselineRun = false;
		this.OnPropertyChanged("RunSelfCheckButtonText");
		this.OnPropertyChanged("RunSetBaselineButtonText");
		this.OnPropertyChanged("IsBaselineInProgress");
		this.FireSelfCheckRoutineIsRunningChanged(false);
		this._runSetBaselineCommand.FireCanExecuteChanged();
		this._runSelfCheckCommand.FireCanExecuteChanged();
		// Must be set before RefreshSelfCheckResults so that rebuild uploads. If the refresh is
		// posted to the dispatcher, the flag is still true when it runs later.
		this._shouldUploadResults = true;
		this.RefreshSelfCheckResults();
		// A side with no completion info, or whose status is SourceNotConnectedOrInFitting, keeps
		// the null text set at initiation.
		if (e.RightCompletedInfo != null && e.RightCompletedInfo.CompletedStatus != FeatureCommandCompletedStatus.SourceNotConnectedOrInFitting)
			this.RightCompletionInfo = e.RightCompletedInfo.Description;
		if (e.LeftCompletedInfo != null && e.LeftCompletedInfo.CompletedStatus != FeatureCommandCompletedStatus.SourceNotConnectedOrInFitting)
			this.LeftCompletionInfo = e.LeftCompletedInfo.Description;
		// Constructed left first, then right; the note is recorded only when the pair reports a
		// supported side.
		Pair<FeatureCommandCompletionInfo> pair = new Pair<FeatureCommandCompletionInfo>(e.LeftCompletedInfo, e.RightCompletedInfo);
		if (pair.SupportedSide != FittingSide.None)
			this.FittingDataManager.CreateBinauralEventTransaction((IEventTransactionContext) new EventTransactionContext(TransactionType.SessionNoteAdjusted)
			{
				SessionNotesAdjustmentContext = (ISessionNotesAdjustmentContext) new SessionNotesAdjustmentContext(new SessionNotesAdjustmentDetails(SessionNotesFeature.SelfDiagnosis, ProFitStringKeys.SELF_CHECK_SESSION_NOTE), pair.SupportedSide)
			}).Dispose();
		IDisposable disposable;
		// When no context was stored for this executor, there is nothing to release.
		if (!this._featureCommandUIBlockingContexts.TryRemove(featureCommandExecutor, out disposable))
			return;
		disposable.Dispose();
	}

	/// <summary>
	/// Flattens each result row into one upload item per side included by CurrentSide, using the
	/// fixed item names and states below. A side without a result is reported as "fail", including
	/// a side whose service is missing.
	/// </summary>
	private IReadOnlyList<SelfCheckResultItem> GetSelfCheckResultsItems()
	{
		List<SelfCheckResultItem> selfCheckResultItemList = new List<SelfCheckResultItem>();
		SideHelper sideHelper = new SideHelper(this.CurrentSide);
		foreach (SelfCheckResult selfCheckResult in this.SelfCheckResults)
		{
			if (sideHelper.IsSideIncluded(FittingSide.Left))
				selfCheckResultItemList.Add(new SelfCheckResultItem()
				{
					Item = this.GetSelfCheckItemNameFromDescription(selfCheckResult.Description),
					Side = "left",
					SelfCheckState = selfCheckResult.HasLeftResult ? this.GetSelfCheckState(selfCheckResult.LeftResult) : "fail",
					SerialNumber = this.Instruments.Left.SerialNumber
				});
			if (sideHelper.IsSideIncluded(FittingSide.Right))
				selfCheckResultItemList.Add(new SelfCheckResultItem()
				{
					Item = this.GetSelfCheckItemNameFromDescription(selfCheckResult.Description),
					Side = "right",
					SelfCheckState = selfCheckResult.HasRightResult ? this.GetSelfCheckState(selfCheckResult.RightResult) : "fail",
					SerialNumber = this.Instruments.Right.SerialNumber
				});
		}
		return (IReadOnlyList<SelfCheckResultItem>) selfCheckResultItemList;
	}

	/// <summary>
	/// Cutoffs: above 75 is success, 26 to 75 is warning, 25 or less is fail. For example 76 gives
	/// success, 75 gives warning, and -1 (no result) gives fail. CreateToolTip uses the same
	/// cutoffs.
	/// </summary>
	private string GetSelfCheckState(int result)
	{
		if (result > 75)
			return "success";
		return result > 25 ? "warning" : "fail";
	}

	/// <summary>
	/// Maps a row's localized description back to a fixed item name by comparing it with the
	/// current translations used in CreateResults; any other text yields "invalid".
	/// </summary>
	private string GetSelfCheckItemNameFromDescription(string description)
	{
		if (description == UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_RECEIVER))
			return "receiver";
		if (description == UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_MICROPHONE))
			return "microphone";
		if (description == UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_CIRCUIT))
			return "circuit";
		return description == UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_HEART_RATE_SENSOR) ? "sensor" : "invalid";
	}

	/// <summary>
	/// Resets texts and re-queries the commands for the new side; the result rows are not rebuilt
	/// here.
	/// </summary>
	private void SelfCheckViewModel_SideChanged(object sender, EventArgs e)
	{
		this.SetInitialInstructionText();
		this.RightCompletionInfo = (string) null;
		this.LeftCompletionInfo = (string) null;
		this._runSetBaselineCommand.FireCanExecuteChanged();
		this._runSelfCheckCommand.FireCanExecuteChanged();
	}

	/// <summary>
	/// Appends rows without clearing, so callers clear SelfCheckResults first. Per side, supported
	/// means the service is non-null, a baseline counts only when supported and captured, and a
	/// result exists only with a baseline and a non-null diagnostic result. Without a result the
	/// value is -1.
	/// </summary>
	private void CreateResults()
	{
		ISelfCheckService selfCheckService1 = ((IFittingInstrument) this.LeftFI).SelfDiagnosisSideManager.SelfCheckService;
		ISelfCheckService selfCheckService2 = ((IFittingInstrument) this.RightFI).SelfDiagnosisSideManager.SelfCheckService;
		bool createLeftResult = selfCheckService1 != null;
		bool createRightResult = selfCheckService2 != null;
		bool leftBaselineSet = createLeftResult && selfCheckService1.IsBaselineCaptured;
		bool rightBaselineSet = createRightResult && selfCheckService2.IsBaselineCaptured;
		bool hasLeftResult = leftBaselineSet && selfCheckService1.SelfCheckDiagnosticResult != null;
		bool hasRightResult = rightBaselineSet && selfCheckService2.SelfCheckDiagnosticResult != null;
		int leftResult1 = hasLeftResult ? selfCheckService1.SelfCheckDiagnosticResult.ReceiverPercentGood : -1;
		int rightResult1 = hasRightResult ? selfCheckService2.SelfCheckDiagnosticResult.ReceiverPercentGood : -1;
		this.SelfCheckResults.Add(new SelfCheckResult()
		{
			Description = UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_RECEIVER),
			IsLeftSupported = createLeftResult,
			IsLeftBaselineSet = leftBaselineSet,
			HasLeftResult = hasLeftResult,
			LeftResult = leftResult1,
			LeftToolTip = this.CreateToolTip(createLeftResult, leftBaselineSet, hasLeftResult, leftResult1),
			IsRightSupported = createRightResult,
			IsRightBaselineSet = rightBaselineSet,
			HasRightResult = hasRightResult,
			RightResult = rightResult1,
			RightToolTip = this.CreateToolTip(createRightResult, rightBaselineSet, hasRightResult, rightResult1)
		});
		// The microphone score is the worse of the two microphones: front 90 and rear 60 gives 60,
		// which is a warning.
		int leftResult2 = hasLeftResult ? Math.Min(selfCheckService1.SelfCheckDiagnosticResult.FrontMicrophonePercentGood, selfCheckService1.SelfCheckDiagnosticResult.RearMicrophonePercentGood) : -1;
		int rightResult2 = hasRightResult ? Math.Min(selfCheckService2.SelfCheckDiagnosticResult.FrontMicrophonePercentGood, selfCheckService2.SelfCheckDiagnosticResult.RearMicrophonePercentGood) : -1;
		this.SelfCheckResults.Add(new SelfCheckResult()
		{
			Description = UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_MICROPHONE),
			IsLeftSupported = createLeftResult,
			IsLeftBaselineSet = leftBaselineSet,
			HasLeftResult = hasLeftResult,
			LeftResult = leftResult2,
			LeftToolTip = this.CreateToolTip(createLeftResult, leftBaselineSet, hasLeftResult, leftResult2),
			IsRightSupported = createRightResult,
			IsRightBaselineSet = rightBaselineSet,
			HasRightResult = hasRightResult,
			RightResult = rightResult2,
			RightToolTip = this.CreateToolTip(createRightResult, rightBaselineSet, hasRightResult, rightResult2)
		});
		// The circuit check is pass or fail, mapped to 100 or 0, so the cutoffs yield only success
		// or fail.
		int leftResult3 = hasLeftResult ? (selfCheckService1.SelfCheckDiagnosticResult.IsCircuitGood ? 100 : 0) : -1;
		int rightResult3 = hasRightResult ? (selfCheckService2.SelfCheckDiagnosticResult.IsCircuitGood ? 100 : 0) : -1;
		this.SelfCheckResults.Add(new SelfCheckResult()
		{
			Description = UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_CIRCUIT),
			IsLeftSupported = createLeftResult,
			IsLeftBaselineSet = leftBaselineSet,
			HasLeftResult = hasLeftResult,
			LeftResult = leftResult3,
			LeftToolTip = this.CreateToolTip(createLeftResult, leftBaselineSet, hasLeftResult, leftResult3),
			IsRightSupported = createRightResult,
			IsRightBaselineSet = rightBaselineSet,
			HasRightResult = hasRightResult,
			RightResult = rightResult3,
			RightToolTip = this.CreateToolTip(createRightResult, rightBaselineSet, hasRightResult, rightResult3)
		});
		// The heart-rate row is added only when a side has a service and its receiver position is
		// CustomHealthable; a null component value makes the comparison false. The row's supported
		// flags use these narrower values, while the baseline and result flags come from the
		// side's service as for the other rows.
		bool createLeftHeartRateResult = createLeftResult && LeftFI.VirtualHearingAid?.GetComponent<IAcousticOptionsFeature>().RicReceiverType?.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.CustomHealthable;
		bool createRightHeartRateResult = createRightResult && RightFI.VirtualHearingAid?.GetComponent<IAcousticOptionsFeature>().RicReceiverType?.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType.CustomHealthable;
		if (createLeftHeartRateResult || createRightHeartRateResult)
		{
			int leftResult4 = hasLeftResult ? (selfCheckService1.SelfCheckDiagnosticResult.IsHeartRateSensorGood ? 100 : 0) : -1;
			int rightResult4 = hasRightResult ? (selfCheckService2.SelfCheckDiagnosticResult.IsHeartRateSensorGood ? 100 : 0) : -1;
			this.SelfCheckResults.Add(new SelfCheckResult()
			{
				Description = UITranslator.GetString(ProFitStringKeys.DIAG_RESULT_HEART_RATE_SENSOR),
				IsLeftSupported = createLeftHeartRateResult,
				IsLeftBaselineSet = leftBaselineSet,
				HasLeftResult = hasLeftResult,
				LeftResult = leftResult4,
				LeftToolTip = this.CreateToolTip(createLeftHeartRateResult, leftBaselineSet, hasLeftResult, leftResult4),
				IsRightSupported = createRightHeartRateResult,
				IsRightBaselineSet = rightBaselineSet,
				HasRightResult = hasRightResult,
				RightResult = rightResult4,
				RightToolTip = this.CreateToolTip(createRightHeartRateResult, rightBaselineSet, hasRightResult, rightResult4)
			});
		}
		// The upload blocks the calling thread until the task finishes and ignores its boolean
		// result. If it throws, the flag stays set for the next rebuild.
		if (!this._shouldUploadResults)
			return;
		SelfCheckViewModel.CloudDataService.UpdateSelfCheckResultsAsync(this.GetSelfCheckResultsItems()).AwaitSynchronously<bool>();
		this._shouldUploadResults = false;
	}

	/// <summary>
	/// Clears and rebuilds the rows on the dispatcher thread. A call from another thread re-posts
	/// itself and returns before the rebuild has run.
	/// </summary>
	private void RefreshSelfCheckResults()
	{
		if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate) new Action(this.RefreshSelfCheckResults));
		}
		else
		{
			this.SelfCheckResults.Clear();
			this.CreateResults();
		}
	}

	/// <summary>
	/// Re-posts itself to the dispatcher when needed. The message names the current side and the
	/// routine, chosen by _wasBaselineRun at the moment the dialog is built.
	/// </summary>
	private void ShowUnexpectedErrorMessage()
	{
		if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate) new Action(this.ShowUnexpectedErrorMessage));
		}
		else
		{
			string messageBoxString = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.ERR_MESSAGE_UNEXPECTED_ERROR), this.CurrentSide.GetCommonSideString(false, SideStringPluralOption.ObscureGrammar), this._wasBaselineRun ? UITranslator.GetString(ProFitStringKeys.SETBASELINE_BUTTON) : UITranslator.GetString(ProFitStringKeys.DIAGNOSTICS_BUTTON));
			SimpleCustomWpfMessageBox.Show(messageBoxString, UITranslator.GetString(ProFitStringKeys.ERR_GENERAL_TITLE), MessageBoxButtons.OK, CustomMessageBoxIcon.Error, "", (ITopMostDialogOwner) null);
		}
	}

	private void SetInitialInstructionText()
	{
		// A live instrument without baseline support is prompted for diagnostics. Otherwise a side
		// with no baseline is prompted to set one, and every other case is prompted for
		// diagnostics.
		if (this.GetACurrentFittingInstrument().Source == FittingInstrumentSource.Live && !this.CanRunBaseline)
			this.InstructionText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.SELF_CHECK_READY_TO_RUN), UITranslator.GetString(ProFitStringKeys.DIAGNOSTICS_BUTTON));
		else if (!this.SelfCheckManager.HasBaseline(this.CurrentSide))
			this.InstructionText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.SELF_CHECK_READY_TO_RUN), UITranslator.GetString(ProFitStringKeys.SETBASELINE_BUTTON));
		else
			this.InstructionText = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.SELF_CHECK_READY_TO_RUN), UITranslator.GetString(ProFitStringKeys.DIAGNOSTICS_BUTTON));
	}

	/// <summary>
	/// Takes the first match. Both baselines with a binaural side gives the both-sides text.
	/// Otherwise a right baseline with the right or binaural side gives the right text, then the
	/// same test runs for the left. Example: binaural with only a left baseline gives the left
	/// text. With no match, the result starts with two blank lines before the confirmation text.
	/// </summary>
	private static string CreateMessage(
		FittingSide currentSide,
		bool rightSideHasBaseline,
		bool leftSideHasBaseline)
	{
		string str = string.Empty;
		if (rightSideHasBaseline && leftSideHasBaseline && currentSide == FittingSide.Binaural)
		{
			str = UITranslator.GetString(ProFitStringKeys.OVERWRITE_BASELINE_BOTH_MESSAGE);
		}
		else if (rightSideHasBaseline && (currentSide == FittingSide.Right || currentSide == FittingSide.Binaural))
		{
			str = UITranslator.GetString(ProFitStringKeys.OVERWRITE_BASELINE_RIGHT_MESSAGE);
		}
		else if (leftSideHasBaseline && (currentSide == FittingSide.Left || currentSide == FittingSide.Binaural))
		{
			str = UITranslator.GetString(ProFitStringKeys.OVERWRITE_BASELINE_LEFT_MESSAGE);
		}
		string str1 = str + Environment.NewLine + Environment.NewLine;
		return str1 + UITranslator.GetString(ProFitStringKeys.OVERWRITE_BASELINE_CONFIRM_MESSAGE);
	}

	private string CreateToolTip(
		bool isSupported,
		bool hasBaseline,
		bool hasResult,
		int resultPercent)
	{
		// Checks in order: unsupported, no baseline, no result, then the score cutoffs. A
		// supported side with a baseline and a result of 50 gets the warning tooltip.
		return !isSupported ? UITranslator.GetString(ProFitStringKeys.DIAG_TOOLTIP_NOT_SUPPORTED) : (!hasBaseline ? UITranslator.GetString(ProFitStringKeys.DIAG_TOOLTIP_NO_BASELINE) : (!hasResult ? UITranslator.GetString(ProFitStringKeys.DIAG_TOOLTIP_NONE) : (resultPercent > 75 ? UITranslator.GetString(ProFitStringKeys.DIAG_TOOLTIP_SUCCESS) : (resultPercent > 25 ? UITranslator.GetString(ProFitStringKeys.DIAG_TOOLTIP_WARNING) : UITranslator.GetString(ProFitStringKeys.DIAG_TOOLTIP_FAIL)))));
	}

	private void FireSelfCheckRoutineIsRunningChanged(bool isRunning)
	{
		// The delegate is copied to a local before the null check, so an unsubscription between
		// the check and the call cannot make the invocation hit null.
		EventHandler<SelfCheckRoutineIsRunningChangedEventArgs> checkRoutineIsRunningChanged = this.SelfCheckRoutineIsRunningChanged;
		if (checkRoutineIsRunningChanged == null)
			return;
		checkRoutineIsRunningChanged(this, new SelfCheckRoutineIsRunningChangedEventArgs(isRunning));
	}
}
