/*
 * Backs a step-by-step real-ear measurement wizard, with one string State naming the current step;
 * each change of State re-evaluates command availability, raises StateChanged, refreshes graph
 * curve visibility and, on reaching FinishStep, calls MuteHearingAids(false, SupportedSide).
 * Choosing a measurement tool resets every per-step flag and status, so progress never carries
 * over from one tool to another. ScanTools builds the tool list from an optional simulated tool
 * plus the registered providers, scanning providers on a background task and handing the result to
 * HandleToolsScanned through the injected IBeginInvoke. Stimulus, maximum sound level and input
 * level choices start from user preferences and are written back as pending preferences when they
 * change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Windows = System.Windows;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Resources = ProFit.Application.FittingViews.Properties.Resources;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
	{
		/// <summary>
		/// Used by ScanTools to queue HandleToolsScanned after the background scan finishes,
		/// instead of calling it from the worker thread.
		/// </summary>
		private readonly IBeginInvoke _beginInvoke;
		private readonly TargetTabUserPreferencesFacade _targetTabUserPreferencesFacade = new TargetTabUserPreferencesFacade();

		/// <summary>
		/// State holds one of these step names and is compared by string equality, so a misspelt
		/// value matches no step.
		/// </summary>
		public const string ReviewStep = "ReviewStep";
		public const string SetupStep = "SetupStep";
		public const string CalibrationStep = "CalibrationStep";
		public const string UnaidedStep = "UnaidedStep";
		public const string AidedStep = "AidedStep";
		public const string ManualAdjustStep = "ManualAdjustStep";
		public const string FinishStep = "FinishStep";
		
		/// <summary>
		/// Every graph in this pair is passed to SetResponseAndTargetCurveVisibility each time
		/// State changes.
		/// </summary>
		public IPair<FittingGraphViewModel> FittingGraphViewModels { get; set; } = new Pair<FittingGraphViewModel>();

		/// <summary>
		/// The Result setter writes a text summary of the wizard outcome into this tracking object.
		/// </summary>
		public ProFit.DataTracking.DataTrackingObjects.RealEarMeasurmentWizardData RealEarMeasurementWizardData { get; } = new ProFit.DataTracking.DataTrackingObjects.RealEarMeasurmentWizardData();

		/// <summary>
		/// Creates a new instance of the <see cref="AutoRealEarViewModel"/> class.
		/// </summary>
		/// <param name="context">The data context.</param>
		public AutoRealEarViewModel(IFittingViewModelContext context, IBeginInvoke beginInvoke)
			: base(context) {
			// Stored before State is assigned, because assigning State runs its setter right away;
			// the command fields are still null here, so the setter's ?. refresh calls do nothing.
			_beginInvoke = beginInvoke;
			// When GetTrueSide reports None for the test "a previous measurement model
			// exists", the wizard opens at SetupStep. Any other result, including one side only,
			// opens at ReviewStep, which loads the stored models.
			State = Instruments.GetTrueSide(x => x.AutoRealEarMeasurementDataManager?.GetPreviousAutoRealEarMeasurementDataModel() != null) == FittingSide.None ? SetupStep : ReviewStep;
			// The unit text is fetched once and appended to each number, so 95 is listed as "95 "
			// followed by the translated unit.
			var dB = UITranslator.GetString(ProFitStringKeys.dB);
			// Eleven entries: "Default" with the marker value -1, then 90 to 135 in 5 dB steps;
			// the int is the value SelectedMaxSoundLevel stores.
			_maxSoundLevelValues = new List<Tuple<string, int>> {
				new Tuple<string, int>(UITranslator.GetString(ProFitStringKeys.Default), -1),
				new Tuple<string, int>("90 " + dB, 90),
				new Tuple<string, int>("95 " + dB, 95),
				new Tuple<string, int>("100 " + dB, 100),
				new Tuple<string, int>("105 " + dB, 105),
				new Tuple<string, int>("110 " + dB, 110),
				new Tuple<string, int>("115 " + dB, 115),
				new Tuple<string, int>("120 " + dB, 120),
				new Tuple<string, int>("125 " + dB, 125),
				new Tuple<string, int>("130 " + dB, 130),
				new Tuple<string, int>("135 " + dB, 135)
			};
		}

		public event EventHandler CloseRequested;
		/// <summary>
		/// Raised by the State setter after its property notifications and command refreshes.
		/// </summary>
		public event EventHandler StateChanged;

		private RealEarMeasurementWizardResult _result;
		public RealEarMeasurementWizardResult Result {
			get => _result;
			// Completed becomes "Completed (Adjust)" when _continueWithExistingData is true and
			// "Completed (New Measurement)" otherwise, Cancelled becomes "Cancelled", and any
			// other value becomes "Unknown". The text uses the flag as it stands when Result is
			// assigned, so the flag must be settled first.
			private set {
				_result = value;
				RealEarMeasurementWizardData.Result = _result switch
				{
					RealEarMeasurementWizardResult.Completed => _continueWithExistingData
						? "Completed (Adjust)"
						: "Completed (New Measurement)",
					RealEarMeasurementWizardResult.Cancelled => "Cancelled",
					_ => "Unknown",
				};
			}
		}

		/// <summary>
		/// Read fresh from the session's fitting model on every get; no change notification is
		/// raised for it here.
		/// </summary>
		public bool IsReadOnly { get { return !AppController.Instance.SessionController.FittingController.Model.CanPerformREMTargetMatch; } }

		private string _state;
		public string State { 
			get => _state;
			set {
				// Runs only on a real change, so assigning the current step again neither re-fires
				// events nor repeats the FinishStep call.
				if (_state != value) {
					_state = value;

					if (_state == FinishStep) {
						MuteHearingAids(false, SupportedSide);
					}

					OnPropertyChanged(nameof(State));
					// AllowSideChange is notified together with State because its value is
					// evaluated against the current step.
					OnPropertyChanged(nameof(AllowSideChange));
					_nextCommand?.FireCanExecuteChanged();
					_okCommand?.FireCanExecuteChanged();
					StateChanged?.Invoke(this, EventArgs.Empty);
					// Runs last, after listeners have already seen the new State.
					FittingGraphViewModels.ForEach(SetResponseAndTargetCurveVisibility);
				}
			}
		}

		private RemTool _remTool;
		private string _assetPath;
		private RemToolError _lastToolError;
		private IDisposable _autoRealEarHearingAidStateScope;

		/// <summary>
		/// ScanTools starts a scan on each provider and StopScanTools stops each; with no
		/// providers, only the simulated tool can ever be found.
		/// </summary>
		private readonly List<IRemToolProvider> _toolProviders = new List<IRemToolProvider>();

		/// <summary>
		/// HasTools and HasMultipleTools read this collection's Count, but their change
		/// notifications must be raised by hand, as ScanTools does.
		/// </summary>
		public ObservableCollection<RemTool> Tools { get; } = new ObservableCollection<RemTool>();

		private RemTool _selectedTool;
		public RemTool SelectedTool {
			get {
				return _selectedTool;
			}
			set {
				// A new tool invalidates all progress: launch, preparation, setup and calibration
				// flags go to false, measurement outcomes go to null, and every step status is
				// cleared.
				if (_selectedTool != value) {
					_selectedTool = value;
					// Chained assignments run right to left, so SetupSuccessful is assigned first
					// and HasToolBeenLaunched last, each through its own setter.
					HasToolBeenLaunched = IsSystemPrepared = SetupSuccessful = false;
					ProbeTubeCalibrationSuccessful = false;
					ProbeTubeCalibrationHasWarning = false;
					ManualAdjustMeasurementSuccessful = AidedMeasurementSuccessful = UnaidedMeasurementSuccessful = null;
					SetupStatus = CalibrationStatus = UnaidedStatus = AidedStatus = ManualAdjustStatus = null;

					// Also runs when the new value is null, for example when ScanTools clears the
					// selection.
					InitializeToolParameters(_selectedTool);

					OnPropertyChanged(nameof(SelectedTool));
					OnPropertyChanged(nameof(HeartBeatToolTip));
					OnPropertyChanged(nameof(ToolSupportsFullCalibration));
					OnPropertyChanged(nameof(ToolSupportsUnaidedMeasurement));
					OnPropertyChanged(nameof(ApplyMeasurementsToAids));

					_launchToolCommand?.FireCanExecuteChanged();
					_startCalibrationCommand?.FireCanExecuteChanged();
					_startUnaidedMeasurementCommand?.FireCanExecuteChanged();
					_startAidedMeasurementCommand?.FireCanExecuteChanged();
					_startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
					_nextCommand?.FireCanExecuteChanged();

					// The preference is written only for a real tool, so the null assignment in
					// ScanTools keeps the stored id available for reselection.
					if (_selectedTool != null) {
						UserPreferencesManagerProxy.Manager.SetPendingStringPreference(UserPreference.AutoREMSelectedIMCServer, _selectedTool?.Id);
					}
				}
			}
		}
		
		public bool ToolSupportsMaxSoundLevel => _selectedTool?.SupportsMaxSoundLevel ?? false;

		public bool ToolHasInitializationProblem => _selectedTool?.HasInitializationProblem ?? false;
		public string ToolInitializationProblem => _selectedTool?.InitializationProblem;

		public IEnumerable<KeyValuePair<string, string>> ToolSupportedStimuli => _selectedTool?.SupportedStimuli;

		/// <summary>
		/// Starts from the stored preference and is copied onto a tool only when the setter runs.
		/// </summary>
		private string _toolStimulus = UserPreferencesManagerProxy.Manager.GetStringPreference(UserPreference.AutoREMSelectedToolStimulus);
		public string ToolStimulus {
			get {
				return _toolStimulus;
			}
			set {
				// Null and unchanged values are ignored, yet the notification below is raised
				// regardless, so a binding that pushed null is told to read back the kept value.
				if (_toolStimulus != value && value != null) {
					_toolStimulus = value;
					if (_selectedTool != null) {
						_selectedTool.Stimulus = value;
					}
					UserPreferencesManagerProxy.Manager.SetPendingStringPreference(UserPreference.AutoREMSelectedToolStimulus, _toolStimulus);
				}
				RaisePropertyChanged(nameof(ToolStimulus));
			}
		}

		private bool _isScanningTools;
		public bool IsScanningTools {
			get { return _isScanningTools; }
			set {
				// SetProperty returns true only when the value actually changed, so commands are
				// re-evaluated only then.
				if (SetProperty(ref _isScanningTools, value, nameof(IsScanningTools))) {
					_scanToolsCommand?.FireCanExecuteChanged();
					_stopScanToolsCommand?.FireCanExecuteChanged();
				}
			}
		}

		private bool _isScanningToolsEnabled;
		public bool IsScanningToolsEnabled {
			get { return _isScanningToolsEnabled; }
			set {
				if (SetProperty(ref _isScanningToolsEnabled, value, nameof(IsScanningToolsEnabled))) {
					_scanToolsCommand?.FireCanExecuteChanged();
				}
			}
		}

		private void ScanTools() {
			// Captured before the selection is cleared: the current tool's Id, or the stored
			// preference when nothing is selected, so HandleToolsScanned can try to reselect it.
			var selectedTool = SelectedTool?.Id ?? UserPreferencesManagerProxy.Manager.GetStringPreference(UserPreference.AutoREMSelectedIMCServer);
			DisposeTools();
			OnPropertyChanged(nameof(HasTools));
			OnPropertyChanged(nameof(HasMultipleTools));

			SelectedTool = null;

			var foundTools = new List<RemTool>();

			var anySimulatedInstrument = Instruments.Any(fi => fi.Source == FittingInstrumentSource.Simulated);
			// A missing setting gives null, which is treated as false.
			var alwaysIncludeSimTool = AppConfigSettings.GetAppSettingBool("AllowAllMeasurementTools") ??
			                           false;

			// The simulated tool's delegate finds the instrument whose Side is the other side of
			// the requested one and returns its Target.
			if (anySimulatedInstrument || alwaysIncludeSimTool) {
				foundTools.Add(new Simulated.SimpleSimulatedRemTool(fs => Instruments.First(fi => fi.Side == fs.ToSide().GetOtherSide()).Target));
			}

			// Real providers are scanned only when no instrument is simulated, unless the config
			// setting forces it, and only when providers exist; otherwise the result is handled at
			// once on this thread.
			if ((!anySimulatedInstrument || alwaysIncludeSimTool) && _toolProviders.Count > 0) {
				IsScanningTools = true;

				// Set the mouse cursor to a loading state.
				var cursor = ApplicationCursorManager.SetDisposableCursor(CursorType.Wait);

				Task.Run(() => {
					// One unsignalled event per provider; WaitAll below returns only after each of
					// them has been set.
					var provider2CompleteSignal = new Dictionary<IRemToolProvider, System.Threading.ManualResetEvent>();
					foreach (var toolProvider in _toolProviders) {
						var signal = provider2CompleteSignal[toolProvider] = new System.Threading.ManualResetEvent(false);
						try {
							// The callback is attached before StartScan, so a scan that reports
							// immediately is still caught.
							toolProvider.ScanComplete = (sender, tools) => {
								foreach (var tool in tools) {
						// The lock serialises additions from provider callbacks, and the Equals
						// check keeps a tool found by two providers from being listed twice.
						lock (foundTools) {
							if (!foundTools.Any(x => x.Equals(tool))) {
								foundTools.Add(tool);
							}
						}
								}
								signal.Set();
							};
							toolProvider.StartScan();
						} catch (Exception e) {
							AutoRealEarHelper.LogMessage("AutoRealEarViewModel.ScanTools: Unexpected error scanning for tools with provider type " +
								toolProvider.GetType() + " -- " + e);
							signal.Set();
						}
					}
					// Blocks the worker until every provider has signalled; a provider that never
					// calls ScanComplete keeps the scan running.
					System.Threading.WaitHandle.WaitAll(provider2CompleteSignal.Values.ToArray());

					// Restore the cursor
					cursor.Dispose();

					IsScanningTools = false;

					// The found list and the remembered id are both captured by the lambda and
					// passed on together.
					_beginInvoke.BeginInvoke(new Action(() => HandleToolsScanned(foundTools, selectedTool)));
				});
			} else {
				HandleToolsScanned(foundTools, selectedTool);
			}
		}

		private void StopScanTools() {
			foreach (var provider in _toolProviders) {
				provider.Stop();
			}
		}

		private void DisposeTools() {
			// Each tool is disposed before the collection is emptied.
			Tools.ForEach(tool => tool.Dispose());
			Tools.Clear();
		}
		
		public bool HasTools {
			get {
				return Tools.Count > 0;
			}
		}
		public bool HasMultipleTools {
			get { return Tools.Count > 1; }
		}
		
		private bool _hasToolBeenLaunched;
		public bool HasToolBeenLaunched {
			get { return _hasToolBeenLaunched; }
			set {
				// A change also affects AllowSideChange and the scan, launch and cancel commands,
				// so all of them are refreshed.
				if (SetProperty(ref _hasToolBeenLaunched, value, nameof(HasToolBeenLaunched))) {
					OnPropertyChanged(nameof(AllowSideChange));
					_scanToolsCommand?.FireCanExecuteChanged();
					_launchToolCommand?.FireCanExecuteChanged();
					_cancelCommand?.FireCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Starts as Binaural until set.
		/// </summary>
		private FittingSide _remTargetMatchSide = FittingSide.Binaural;
		public FittingSide REMTargetMatchSide {
			get { return _remTargetMatchSide; }
			set { SetProperty(ref _remTargetMatchSide, value, nameof(REMTargetMatchSide)); }
		}

		public string HeartBeatToolTip {
			get {
				// DisplayDetails is preferred and DisplayName is the fallback; with no tool the
				// builder starts empty, giving ": " plus the connection word, and a tool named X
				// that is disconnected gives "X: " plus the Disconnected text.
				var sb = new StringBuilder(SelectedTool?.DisplayDetails ?? SelectedTool?.DisplayName);
				sb.Append(": ");
				if (ToolIsConnected) {
					sb.Append(UITranslator.GetString(ProFitStringKeys.Connected));
				} else {
					sb.Append(UITranslator.GetString(ProFitStringKeys.Disconnected));
				}
				return sb.ToString();
			}
		}

		private bool ApplyMeasurementsToAids {
			get {
				// True for every tool other than the IMC compliance tool, including when no tool
				// is selected.
				return (_selectedTool as IMC.IMCComplianceRemTool) == null;
			}
		}

		private bool _toolIsConnected;
		public bool ToolIsConnected {
			get { return _toolIsConnected; }
			set {
				// Connection state gates every start and stop measurement command as well as next
				// and cancel, so all of them are refreshed on a change.
				if (SetProperty(ref _toolIsConnected, value, nameof(ToolIsConnected))) {
					OnPropertyChanged(nameof(HeartBeatToolTip));
					_startCalibrationCommand?.FireCanExecuteChanged();
					_stopCalibrationCommand?.FireCanExecuteChanged();
					_startUnaidedMeasurementCommand?.FireCanExecuteChanged();
					_stopUnaidedMeasurementCommand?.FireCanExecuteChanged();
					_startAidedMeasurementCommand?.FireCanExecuteChanged();
					_stopAidedMeasurementCommand?.FireCanExecuteChanged();
					_startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
					_stopManualAdjustMeasurementCommand?.FireCanExecuteChanged();
					_nextCommand?.FireCanExecuteChanged();
					_cancelCommand?.FireCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Only the exact Calibration capability counts; any other capability value gives false.
		/// </summary>
		public bool ToolSupportsFullCalibration => SelectedTool != null && SelectedTool.CalibrationCapability == RemToolCalibrationCapability.Calibration;

		public bool ToolSupportsUnaidedMeasurement => SelectedTool != null && SelectedTool.SupportsUnaidedMeasurement;

		private bool _isSystemPrepared;
		public bool IsSystemPrepared {
			get { return _isSystemPrepared; }
			set {
				// Preparation gates the next and cancel commands.
				if (SetProperty(ref _isSystemPrepared, value, nameof(IsSystemPrepared))) {
					_nextCommand?.FireCanExecuteChanged();
					_cancelCommand?.FireCanExecuteChanged();
				}
			}
		}

		private bool _setupSuccessful;

		private BinauralValuesControlViewModel _fittingFormulaViewModel;
		public BinauralValuesControlViewModel FittingFormulaViewModel {
			get { return _fittingFormulaViewModel; }
			private set { SetProperty(ref _fittingFormulaViewModel, value, nameof(FittingFormulaViewModel)); }
		}

		/// <summary>
		/// Builds a new row model on each call instead of editing the old one, so the property
		/// setter's notification makes bindings pick up the new row.
		/// </summary>
		private void RefreshFittingFormula() {
			var sideHelper = new SideHelper(CurrentSide);
			FittingFormulaViewModel = new BinauralValuesControlViewModel(null, null, null, null) {
				RowName = "FittingFormula"
			};
			FittingFormulaViewModel.Items.Add(new BinauralValuesControlItem {
				ColumnName = "Settings",
				RightValue = FittingFormulaListManager.Instance.GetFittingFormulaItem(RightFI.ModelAndTargetParameters.FittingFormula),
				LeftValue = FittingFormulaListManager.Instance.GetFittingFormulaItem(LeftFI.ModelAndTargetParameters.FittingFormula),
				RightTemplateName = "StringValueTemplate",
				LeftTemplateName = "StringValueTemplate",
				RightValueExists = sideHelper.IsSideIncluded(FittingSide.Right),
				LeftValueExists = sideHelper.IsSideIncluded(FittingSide.Left),
			});
		}

		private BinauralValuesControlViewModel _experienceLevelStatusViewModel;
		public BinauralValuesControlViewModel ExperienceLevelStatusViewModel {
			get { return _experienceLevelStatusViewModel; }
			private set { SetProperty(ref _experienceLevelStatusViewModel, value, nameof(ExperienceLevelStatusViewModel)); }
		}

		/// <summary>
		/// True as soon as any supported instrument has gain acclimation in automatic mode.
		/// </summary>
		public bool ShowAutoAcclimatizationWarning => SupportedInstruments.Any(x => IsAutoAcclimatizationOn(x.VirtualHearingAid));

		private bool IsAutoAcclimatizationOn(IVirtualHearingAid vha) => vha?.GetComponent<IGainAcclimationFeature>()?.IsInAutomaticMode ?? false;

		/// <summary>
		/// Returns the not-supported text when the experience manager is unavailable, the automatic
		/// text in automatic mode, otherwise the label for the current experience level position; a
		/// null aid or a missing feature gives null.
		/// </summary>
		private string GetExperienceLevelStatus(IVirtualHearingAid vha) {
			var notSupported = UITranslator.GetString(ProFitStringKeys.notSupported);
			var automatic = UITranslator.GetString(ProFitStringKeys.automatic);
			if (!BirthDateManager.IsExperienceManagerSupported()) {
				return notSupported;
			} else {
				return IsAutoAcclimatizationOn(vha) ?
					automatic :
					vha?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation.ExperienceLevel.GetCatLabelForCurrentPosition();
			}
		}

		private void RefreshExperienceLevelStatus() {
			var sideHelper = new SideHelper(CurrentSide);
			ExperienceLevelStatusViewModel = new BinauralValuesControlViewModel(null, null, null, null) {
				RowName = "ExperienceLevel"
			};
			ExperienceLevelStatusViewModel.Items.Add(new BinauralValuesControlItem {
				ColumnName = "Settings",
				RightValue = GetExperienceLevelStatus(RightFI.VirtualHearingAid),
				LeftValue = GetExperienceLevelStatus(LeftFI.VirtualHearingAid),
				RightTemplateName = "StringValueTemplate",
				LeftTemplateName = "StringValueTemplate",
				RightValueExists = sideHelper.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Right),
				LeftValueExists = sideHelper.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Left)
			});
		}

		private BinauralValuesControlViewModel _acousticOptionsViewModel;
		public BinauralValuesControlViewModel AcousticOptionsViewModel {
			get { return _acousticOptionsViewModel; }
			private set { SetProperty(ref _acousticOptionsViewModel, value, nameof(AcousticOptionsViewModel)); }
		}

		/// <summary>
		/// Null when the instrument has no virtual hearing aid; the vent description is used only
		/// when the earpiece kind is Vent, and the earbud description for any other kind.
		/// </summary>
		private string GetAcousticOption(IFittingInstrument fi) {
			if (fi.VirtualHearingAid == null) return null;

			if (fi.AcousticOptionSideManager.CurrentEarpieceKind != EarpieceKind.Vent) {
				return fi.AcousticOptionSideManager.GetEarbudString();
			} else {
				return fi.AcousticOptionSideManager.GetVentString();
			}
		}

		private void RefreshAcousticOptions() {
			var sideHelper = new SideHelper(CurrentSide);
			AcousticOptionsViewModel = new BinauralValuesControlViewModel(null, null, null, null) {
				RowName = "AcousticOptions"
			};
			AcousticOptionsViewModel.Items.Add(new BinauralValuesControlItem {
				ColumnName = "Settings",
				RightValue = GetAcousticOption(RightFI),
				LeftValue = GetAcousticOption(LeftFI),
				RightTemplateName = "StringValueTemplate",
				LeftTemplateName = "StringValueTemplate",
				RightValueExists = sideHelper.IsSideIncluded(FittingSide.Right),
				LeftValueExists = sideHelper.IsSideIncluded(FittingSide.Left)
			});
		}

		private readonly List<Tuple<string, int>> _maxSoundLevelValues;
		public IEnumerable<Tuple<string, int>> MaxSoundLevels => _maxSoundLevelValues;

		/// <summary>
		/// Starts from the stored preference; -1 matches the "Default" entry in the list built by
		/// the constructor.
		/// </summary>
		private int _selectedMaxSoundLevel = UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.AutoREMMaxSoundLevel);
		public int SelectedMaxSoundLevel {
			get { return _selectedMaxSoundLevel; }
			set {
				// The pending preference is written only when SetProperty reports a real change.
				if (SetProperty(ref _selectedMaxSoundLevel, value, nameof(SelectedMaxSoundLevel))) {
					UserPreferencesManagerProxy.Manager.SetPendingIntPreference(UserPreference.AutoREMMaxSoundLevel, _selectedMaxSoundLevel);
				}
			}
		}

		private bool _showInputLevelsPopup;
		private DelegateCommand _showInputLevelsPopupCommand;

		/// <summary>
		/// Soft and loud levels start from preferences, while the medium level always starts
		/// enabled.
		/// </summary>
		private bool _measureSoft = UserPreferencesManagerProxy.Manager.GetBoolPreference(UserPreference.AutoREMIncludeSoftInputLevel);
		private bool _measureMedium = true;
		private bool _measureLoud = UserPreferencesManagerProxy.Manager.GetBoolPreference(UserPreference.AutoREMIncludeLoudInputLevel);

		/// <summary>
		/// Null means no target level has been set for that input level.
		/// </summary>
		private int? _targetLevelSoft;
		private int? _targetLevelMedium;
		private int? _targetLevelLoud;
		private int _selectedMPOSweepLevel = UserPreferencesManagerProxy.Manager.GetIntPreference(UserPreference.AutoREMMPOSweepLevel);
		private List<Tuple<string, int>> _mpoSweepLevels;

		private string _setupStatus;

		private bool _isProbeTubeCalibrationRunning;
		private bool _probeTubeCalibrationHasWarning;

		/// <summary>
		/// Null is the value the SelectedTool setter restores, meaning calibration has not produced
		/// an outcome yet; true and false are results.
		/// </summary>
		private bool? _probeTubeCalibrationSuccessful;

		private string _calibrationStatus;

		private SortedList<int, double> _rightAverageREUGPoints;
		private SortedList<int, double> _leftAverageREUGPoints;
		private bool _isUnaidedMeasurementRunning;

		/// <summary>
		/// Same three-way meaning as the calibration outcome: null until a measurement reports.
		/// </summary>
		private bool? _unaidedMeasurementSuccessful;

		private string _unaidedStatus;

		private bool _isAidedMeasurementRunning;

		private bool? _aidedMeasurementSuccessful;

		private string _aidedStatus;

		private bool _hasCriticalError;

		private bool? _stepSuccessfulOverride;

		private string _stepStatusOverride;

		private bool? _manualAdjustMeasurementSuccessful;

		private bool _anyManualAdjustments;

		private string _manualAdjustStatusStatus;

		/// <summary>
		/// If True, the State will go to the AdjustmentView regardless of the current beginning of the wizard
		/// </summary>
		private bool _continueWithExistingData = false;

		private BinauralTimestampViewModel _measurementTimestampViewModel;

		/// <summary>
		/// Per-side point lists start empty rather than null, and SortedList keeps them ordered by
		/// their int key.
		/// </summary>
		private SortedList<int, double> _rightProbeTubeCalibrationPoints = new SortedList<int, double>();
		private SortedList<int, double> _leftProbeTubeCalibrationPoints = new SortedList<int, double>();
		private SortedList<int, double> _rightUnaidedPoints = new SortedList<int, double>();
		private SortedList<int, double> _leftUnaidedPoints = new SortedList<int, double>();

		private AutoRealEarFineTuningTablesViewModel _currentFineTuningTablesViewModel;

		#region Commands
		/// <summary>
		/// Commands are created outside this part of the class; every refresh uses ?. so calls made
		/// before they exist do nothing.
		/// </summary>
		private DelegateCommand _scanToolsCommand;
		private DelegateCommand _stopScanToolsCommand;
		private DelegateCommand _launchToolCommand;
		private DelegateCommand _targetMatchCommand;
		private DelegateCommand _startCalibrationCommand;
		private DelegateCommand _stopCalibrationCommand;
		private DelegateCommand _startUnaidedMeasurementCommand;
		private DelegateCommand _stopUnaidedMeasurementCommand;
		private DelegateCommand _startAidedMeasurementCommand;
		private DelegateCommand _stopAidedMeasurementCommand;
		private DelegateCommand _startManualAdjustMeasurementCommand;
		private DelegateCommand _stopManualAdjustMeasurementCommand;
		private DelegateCommand _nextCommand;
		private DelegateCommand _newMeasurementCommand;
		private DelegateCommand _adjustCommand;
		private DelegateCommand _okCommand;
		private DelegateCommand _cancelCommand;
		#endregion

		/// <summary>
		/// Each pair holds one dictionary per side, keyed by input level category, for the
		/// responses captured after a given measurement stage.
		/// </summary>
		private IPair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>> _measuredResponsesAfterFirstMeasurement;
		private IPair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>> _measuredResponsesAfterSecondMeasurement;
		private IPair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>> _measuredResponsesAfterManualAdjustments;
		private IPair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>> _speechRegionsAfterSecondMeasurement;
		private IPair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>> _speechRegionsAfterManualAdjustments;
	}
}
