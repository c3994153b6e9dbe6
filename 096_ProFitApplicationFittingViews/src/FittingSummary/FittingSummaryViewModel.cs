/*
 * Builds the fitting summary screen's view model for both hearing instruments: instrument info,
 * feature-support flags, navigation commands, a list of user controls and a per-side list of
 * indicator rows. The constructor wires child summary view models that share the fitting context
 * and this instance, computes the support flags once and builds the navigation commands. SetActive
 * and SetInactive attach and detach handlers for composite indicator changes, status changes,
 * wireless state changes and undo stack changes, and these handlers rebuild the indicator list.
 * RefreshIndicators does nothing unless this view model is active. The report flag is stored here
 * so that report mode survives when the instrument info objects are rebuilt.
 */
namespace ProFit.Application.FittingViews.FittingSummary
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Text;
	using System.Windows.Input;

	using PRINOZO.Common.ComponentFramework.Data;
	using PRINOZO.TeldeLia.Definition.ProductStructures;

	using ProFit.Application.FittingLogicCore;
	using ProFit.Application.FittingViews.AcousticAnalyzer;
	using ProFit.Application.FittingViews.AdjustmentBinding;
	using ProFit.Application.FittingViews.Indicators;
	using ProFit.Application.FittingViews.UserControls;
	using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
	using ProFit.Application.MVC;
	using ProFit.Controls.General.WPF;
	using ProFit.Framework.Components;

	using ProFitStringEnums;

	using Zenrovio.Shared.Framework.MVVM;

	using PRINOZO.VirtualFitting.Features.Directionality;
	using PRINOZO.VirtualFitting.Features.Framework;
	using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
	using PRINOZO.VirtualFitting.Features.Indicators;
	using PRINOZO.VirtualFitting.Features.UserControls;
	using PRINOZO.VirtualFitting.HearingAid;

	using PersonalVoiceAssistantIndicatorViewModel = ProFit.Application.FittingViews.Indicators.PersonalVoiceAssistantIndicatorViewModel;
	using ProFit.Application.FittingViews.CommonViewModels;
	using ProFit.Application.FittingViews.UserControls.ReportControl;

	/// <summary>
	/// MEF NonShared creation gives every import its own instance, so the event subscriptions made
	/// in SetActive belong to one instance only.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class FittingSummaryViewModel : AdjustmentFittingViewModel
	{
		private readonly AFIViewModel _afiViewModel;

		public InstrumentInfoViewModel RightInstrumentInfo { get; private set; }
		public InstrumentInfoViewModel LeftInstrumentInfo { get; private set; }

		public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; private set; }

		public UserControlsReportControlViewModel UserControlsReportControlViewModel { get; set; }

		private readonly SoundManagerViewModel _soundManagerViewModel;

		private readonly IndicatorsViewModel _indicatorsViewModel;

		private readonly ConfigurationPanelViewModel _configurationPanelViewModel;

		public FittingSummaryStatusesViewModel StatusesViewModel { get; }
		public FittingSummaryPresetFeaturesViewModel PresetFeaturesViewModel { get; }
		public FittingSummaryAccessoriesViewModel AccessoriesViewModel { get; }

		/// <summary>
		/// Backing field for IsReport, also read by the wireless handler to restore report mode on
		/// freshly built instrument info objects.
		/// </summary>
		private bool isReport;

		private readonly ResetDataLogViewModel resetDataLogViewModel;

		/// <summary>
		/// The sound manager field is assigned before PresetFeaturesViewModel is created because
		/// that child receives it. The children also receive this instance before the constructor
		/// has finished.
		/// </summary>
		[ImportingConstructor]
		public FittingSummaryViewModel(
			ResetDataLogViewModel resetDataLogViewModel,
			AFIViewModel afiViewModel,
			IFittingViewModelContext context,
			ICurrentMemoryIndexProvider currentMemoryIndexProvider,
			SoundManagerViewModel soundManagerViewModel,
			IndicatorsViewModel indicatorsViewModel,
			ConfigurationPanelViewModel configurationPanelViewModel,
			UserControlsReportControlViewModel userControlsReportControlViewModel,
			IPromptForAutoSleepTinnitusConflict promptForAutoSleepTinnitusConflict)
			: base(context)
		{
			this.resetDataLogViewModel = resetDataLogViewModel;
			_afiViewModel = afiViewModel;
			_soundManagerViewModel = soundManagerViewModel;
			_indicatorsViewModel = indicatorsViewModel;
			_configurationPanelViewModel = configurationPanelViewModel;

			AccessoriesViewModel = new FittingSummaryAccessoriesViewModel(context, this);
			StatusesViewModel = new FittingSummaryStatusesViewModel(context, promptForAutoSleepTinnitusConflict, this);
			PresetFeaturesViewModel = new FittingSummaryPresetFeaturesViewModel(context, this, _soundManagerViewModel);

			CurrentMemoryIndexProvider = currentMemoryIndexProvider;
			UserControlsReportControlViewModel = userControlsReportControlViewModel;

			// The instrument info objects start without the report flag; IsReport and the wireless
			// handler copy it onto them later.
			LeftInstrumentInfo = InstrumentInfoViewModel.GetInstrumentInfo(context.LeftInstrument, FittingSide.Left, true);
			RightInstrumentInfo = InstrumentInfoViewModel.GetInstrumentInfo(context.RightInstrument, FittingSide.Right, true);

			// The support flags are computed only here; no handler in this class recomputes them
			// when instrument state changes later.
			this.IsFrequencyTranslationSupported = GetSupportsFrequencyTranslation();
			this.IsEarToEarConfigurationSupported = GetSupportsEarToEarConfiguration();
			this.IsTinnitusSupported = GetSupportsTinnitus();
			this.IsDirectionalitySupported = GetSupportsDirectionality();
			this.IsAdaptiveFeaturesSupported = GetSupportsAdaptiveFeatures();

			// Each navigation command is built by the base class from the selector that picks one
			// entry of its navigation command set.
			NavigateToMemoriesCommand = GetNavigationCommand(commands => commands.NavigateToMemories);

			NavigateToIndicatorsCommand = GetNavigationCommand(commands => commands.NavigateToIndicators);

			NavigateToUserControlSyncingCommand = GetNavigationCommand(commands => commands.NavigateToUserControlsAssignUserControls);

			NavigateToWirelessConfigurationAccessoriesCommand = GetNavigationCommand(commands => commands.NavigateToWirelessConfigurationAccessories);

			NavigateToFrequencyTranslationCommand = GetNavigationCommand(commands => commands.NavigateToFrequencyTranslation);

			NavigateToTinnitusCommand = GetNavigationCommand(commands => commands.NavigateToTinnitus);
		}

		/// <summary>
		/// Subscriptions are added before base.SetActive runs. A handler that fires earlier still
		/// reaches RefreshIndicators, which returns unless IsActive is already true.
		/// </summary>
		protected override void SetActive()
		{
			_soundManagerViewModel.IsActive = true;
			_configurationPanelViewModel.IsActive = true;
			UserControlsReportControlViewModel.IsActive = true;

			// Only composite indicators that exist at activation are subscribed. Calling SetActive
			// twice without SetInactive would attach every handler a second time and double the
			// refreshes.
			foreach (CompositeIndicatorViewModel compositeIndicator in _indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators)
			{
				compositeIndicator.PropertyChanged += this.CompositeIndicatorViewModelOnPropertyChanged;
			}

			this.StatusesViewModel.StatusChanged += this.StatusesViewModel_StatusChanged;
			ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged += this.WirelessFeatureStateProvider_ScifStateChanged;

			GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoMgr_UndoStackChanged;

			this._afiViewModel.IsActive = true;

			base.SetActive();
		}

		/// <summary>
		/// Detaches the same handlers from the same collections as SetActive, so the screen stops
		/// refreshing while it is hidden.
		/// </summary>
		protected override void SetInactive()
		{
			_soundManagerViewModel.IsActive = false;
			_configurationPanelViewModel.IsActive = false;
			UserControlsReportControlViewModel.IsActive = false;

			foreach (CompositeIndicatorViewModel compositeIndicator in _indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators)
			{
				compositeIndicator.PropertyChanged -= this.CompositeIndicatorViewModelOnPropertyChanged;
			}

			this.StatusesViewModel.StatusChanged -= this.StatusesViewModel_StatusChanged;
			ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged -= this.WirelessFeatureStateProvider_ScifStateChanged;

			GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= this.UndoMgr_UndoStackChanged;

			base.SetInactive();
		}

		/// <summary>
		/// Base-class hook: rebuilds the indicator rows, makes the reset data log command re-query
		/// CanExecute, then rebuilds the user control list.
		/// </summary>
		protected override void RefreshAdjustmentViewModels()
		{
			RefreshIndicators();

			this.resetDataLogViewModel.Command.FireCanExecuteChanged();

			RefreshUserControls();
		}

		/// <summary>
		/// As FCPs can be updated after user is already in FittingSummary, indicators should be refreshed. This happens, e.g.,
		/// after changing Wireless Configuration->Accessories setting specific for CROS devices.
		/// </summary>
		private void WirelessFeatureStateProvider_ScifStateChanged(object sender, EventArgs e)
		{
			this.RefreshIndicators();
			// New instrument info objects replace the old ones, so the stored report flag is
			// copied onto them. PropertyChanged is then raised by hand because these
			// auto-properties do not notify.
			this.LeftInstrumentInfo = InstrumentInfoViewModel.GetInstrumentInfo(this.Instruments[Side.Left], FittingSide.Left, true);
			this.RightInstrumentInfo = InstrumentInfoViewModel.GetInstrumentInfo(this.Instruments[Side.Right], FittingSide.Right, true);
			this.LeftInstrumentInfo.IsReport = this.isReport;
			this.RightInstrumentInfo.IsReport = this.isReport;
			this.OnPropertyChanged(nameof(this.LeftInstrumentInfo));
			this.OnPropertyChanged(nameof(this.RightInstrumentInfo));
		}

		/// <summary>
		/// Undo and redo can change adjustment values behind the indicators, so the rows are
		/// rebuilt.
		/// </summary>
		private void UndoMgr_UndoStackChanged(object sender, EventArgs e)
		{
			RefreshIndicators();
		}

		/// <summary>
		/// Evaluated on every read. It is true when any instrument supports the user controls
		/// feature, where a null hearing aid counts as false, or when any instrument supports
		/// tinnitus.
		/// </summary>
		public bool SupportsUserControls
		{
			get
			{
				if (Instruments.Any(x => x.VirtualHearingAid?.IsComponentSupported<IUserControlsFeature>() ?? false))
				{
					return true;
				}
				else if (Instruments.Any(x => x.TinnitusManager.IsTinnitusSupported))
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// ToList takes a fixed snapshot for binding; the property has a private setter with no
		/// notification, so the change is raised explicitly.
		/// </summary>
		private void RefreshUserControls()
		{
			this.UserControls = GetSupportedUserControls().ToList();
			this.OnPropertyChanged(nameof(this.UserControls));
		}

		public IEnumerable<GestureBasedUserControlModel> UserControls { get; private set; }
		/// <summary>
		/// Requests gesture-based user controls for the binaural side from the configuration panel.
		/// </summary>
		private IEnumerable<GestureBasedUserControlModel> GetSupportedUserControls()
		{
			return UserControlsUtilities.GetUserControlsByGesture(_configurationPanelViewModel, FittingSide.Binaural);
		}

		/// <summary>
		/// An instrument is summarized only if the base class supports it and its legacy product
		/// family id, cast to ProductFamily, is rejected by IsTopazOneProductFamily.
		/// </summary>
		internal bool ShouldShowSummary(IFittingInstrument fi)
		{
			return this.IsInstrumentSupported(fi)
				&& !ProductFamilyExtensions.IsTopazOneProductFamily((ProductFamily)fi.VirtualHearingAid.HearingAidConfiguration.LegacyProductFamilyId);
		}

		/// <summary>
		/// The summary shows both sides together, so side switching is disabled.
		/// </summary>
		public override bool AllowSideChange { get { return false; } }

		#region BinauralValues

		/// <summary>
		/// Returns null outside report mode. Example: Right, report, header gives
		/// "ReportRightSideIndicatorHeaderTemplate"; Left, report, no header gives
		/// "ReportLeftSideIndicatorTemplate".
		/// </summary>
		private static string GetBinauralValuesSideIndicatorTemplateName(FittingSide side, bool isReport, bool isHeader)
		{
			if (!isReport)
			{
				return null;
			}

			StringBuilder builder = new StringBuilder();
			builder.Append("Report");
			builder.Append(side);
			builder.Append("SideIndicator");
			if (isHeader)
			{
				builder.Append("Header");
			}
			builder.Append("Template");
			return builder.ToString();
		}

		/// <summary>
		/// Passes the right-side template name before the left-side one, and leaves the first two
		/// constructor arguments null.
		/// </summary>
		internal static BinauralValuesControlViewModel CreateBinauralValuesModel(string rowName, bool isReport, bool alwaysShowSideIndicators = false, bool isHeader = false)
		{

			return new BinauralValuesControlViewModel(null, null, GetBinauralValuesSideIndicatorTemplateName(FittingSide.Right, isReport, isHeader), GetBinauralValuesSideIndicatorTemplateName(FittingSide.Left, isReport, isHeader))
			{
				RowName = rowName,
				ScopeSharedSizeGroup = false,
				AlwaysShowSideIndicators = alwaysShowSideIndicators
			};
		}

		/// <summary>
		/// A null or disabled adjustment maps to NotSupported, IsSelected false maps to Disabled,
		/// and anything else maps to Enabled. That includes IsSelected null, so an indeterminate
		/// state shows as Enabled.
		/// </summary>
		private static BoolPerSideStatus GetBoolPerSideStatus(INullableBooleanAdjustmentViewModel adjustment)
		{
			if (adjustment == null || !adjustment.IsEnabled)
			{
				return BoolPerSideStatus.NotSupported;
			}

			if (adjustment.IsSelected == false)
			{
				return BoolPerSideStatus.Disabled;
			}

			return BoolPerSideStatus.Enabled;
		}

		/// <summary>
		/// Same mapping as the nullable overload, for plain boolean adjustments.
		/// </summary>
		private static BoolPerSideStatus GetBoolPerSideStatus(IBooleanAdjustmentViewModel adjustment)
		{
			if (adjustment == null || !adjustment.IsEnabled)
			{
				return BoolPerSideStatus.NotSupported;
			}

			if (adjustment.IsSelected == false)
			{
				return BoolPerSideStatus.Disabled;
			}

			return BoolPerSideStatus.Enabled;
		}

		#endregion


		private void StatusesViewModel_StatusChanged(object sender, EventArgs e)
		{
			RefreshIndicators();
		}

		public ICommand ResetSideAfterNavigationCommand { get; set; }

		/// <summary>
		/// Exposes the same command object whose CanExecuteChanged is fired in
		/// RefreshAdjustmentViewModels.
		/// </summary>
		public ICommand ResetDataLogCommand
		{
			get { return this.resetDataLogViewModel.Command; }
		}

		public ICommand SaveCommand { get; set; }

		public ICommand PrintCommand { get; set; }

		public ICommand ShowGraphsCommand { get; set; }

		/// <summary>
		/// Rebuilds Indicators as a new list on every full run and raises PropertyChanged only at
		/// the end. The early returns leave the previous list, or null before the first full run,
		/// in place.
		/// </summary>
		private void RefreshIndicators()
		{
			if (!this.IsActive)
			{
				return;
			}

			// When no supported instrument has the indicators feature, the list is not rebuilt.
			if (!this.SupportedInstruments.Any(x => x.VirtualHearingAid.IsComponentSupported<IIndicatorsFeature>()))
			{
				return;
			}


			Indicators = new List<BoolPerSideViewModel>();

			// Fall management and voice assistant composites can appear more than once, so these
			// flags make each group add its rows at most once per refresh.
			bool isFallManagementIndicatorsAdded = false;
			bool isPersonalVoiceAssistantIndicatorsAdded = false;
			// Only composites whose indeterminate-state adjustment is non-null and enabled are
			// considered.
			foreach (CompositeIndicatorViewModel compositeIndicatorViewModel in this._indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators.Cast<CompositeIndicatorViewModel>().Where(model => model.EnabledAdjustmentWithIndeterminateState?.IsEnabled == true))
			{
				if (compositeIndicatorViewModel is FallManagementIndicatorViewModel)
				{
					if (!isFallManagementIndicatorsAdded)
					{
						AddFallManagementIndicators();
						isFallManagementIndicatorsAdded = true;
					}
				}
				else if (compositeIndicatorViewModel is PersonalVoiceAssistantIndicatorViewModel)
				{
					if (!isPersonalVoiceAssistantIndicatorsAdded)
					{
						this.AddPersonalVoiceAssistantIndicators();
						isPersonalVoiceAssistantIndicatorsAdded = true;
					}
				}
				else
				{
					// Index is the current count, so rows are numbered 0, 1, 2 in insertion order.
					// For example, two generic indicators followed by the LED row get 0, 1 and 2.
					BoolPerSideViewModel indicatorModel = new BoolPerSideViewModel()
					{
						Name = compositeIndicatorViewModel.Label,
						RightStatus = GetBoolPerSideStatus(compositeIndicatorViewModel.EnabledAdjustmentWithIndeterminateState.RightAdjustment),
						LeftStatus = GetBoolPerSideStatus(compositeIndicatorViewModel.EnabledAdjustmentWithIndeterminateState.LeftAdjustment),
						CurrentSide = this.CurrentSide,
						Index = this.Indicators.Count
					};
					this.Indicators.Add(indicatorModel);
				}
			}

			// LED isn't displayed as composite indicator
			if (_indicatorsViewModel.GlobalIndicatorContainerViewModel.IsLedEnabledViewModel.IsEnabled)
			{
				// The LED row is always appended after every composite row.
				BoolPerSideViewModel indicatorModel = new BoolPerSideViewModel()
				{
					Name = UITranslator.GetString(ProFitStringKeys.Fitting_Indicators_LED),
					RightStatus = GetBoolPerSideStatus(_indicatorsViewModel.GlobalIndicatorContainerViewModel.IsLedEnabledViewModel.RightAdjustment),
					LeftStatus = GetBoolPerSideStatus(_indicatorsViewModel.GlobalIndicatorContainerViewModel.IsLedEnabledViewModel.LeftAdjustment),
					CurrentSide = this.CurrentSide,
					Index = this.Indicators.Count
				};
				this.Indicators.Add(indicatorModel);
			}

			this.OnPropertyChanged(nameof(this.Indicators));
		}

		/// <summary>
		/// Searches all composites, not only the filtered ones, and adds one row with both sides
		/// shown as Enabled whenever the indicator is supported, whatever the per-side adjustments
		/// are.
		/// </summary>
		private void AddFallManagementIndicators()
		{
			var fallManagementViewModel = (FallManagementIndicatorViewModel)_indicatorsViewModel.CompositeIndicatorContainerViewModel.CompositeIndicators.Where(
					viewModel => viewModel is FallManagementIndicatorViewModel).FirstOrDefault();

			if (fallManagementViewModel != null && fallManagementViewModel.IsIndicatorSupported)
			{
				BoolPerSideViewModel fallManagementIndicatorModel = new BoolPerSideViewModel()
				{
					Name = fallManagementViewModel.Label,
					RightStatus = BoolPerSideStatus.Enabled,
					LeftStatus = BoolPerSideStatus.Enabled,
					CurrentSide = this.CurrentSide,
					Index = this.Indicators.Count
				};
				this.Indicators.Add(fallManagementIndicatorModel);
			}
		}

		/// <summary>
		/// Holds the position the voice assistant row takes in Indicators. It is set to the current
		/// count even when no row is added.
		/// </summary>
		private int _personalVoiceAssistantIndicatorIndex;

		/// <summary>
		/// Both sides share one status: Enabled when IsForceEnabled is true, Disabled otherwise.
		/// </summary>
		private void AddPersonalVoiceAssistantIndicators()
		{
			var PersonalVoiceAssistantViewModel = (CompositeIndicatorViewModel)_indicatorsViewModel.CompositeIndicatorContainerViewModel
				.CompositeIndicators.Where(
					viewModel => viewModel is PersonalVoiceAssistantIndicatorViewModel).FirstOrDefault();
			this._personalVoiceAssistantIndicatorIndex = Indicators.Count;

			// The type pattern also rejects the null that FirstOrDefault returns when there is no
			// such composite.
			if (PersonalVoiceAssistantViewModel is PersonalVoiceAssistantIndicatorViewModel personalVoiceAssistantIndicatorViewModel)
			{
				if (personalVoiceAssistantIndicatorViewModel.IsForceEnabled)
				{
					var personalVoiceAssistantIndicatorModel = new BoolPerSideViewModel()
					{
						Name = personalVoiceAssistantIndicatorViewModel.Label,
						RightStatus = BoolPerSideStatus.Enabled,
						LeftStatus = BoolPerSideStatus.Enabled,
						CurrentSide = this.CurrentSide,
						Index = this._personalVoiceAssistantIndicatorIndex
					};
					this.Indicators.Add(personalVoiceAssistantIndicatorModel);
				}
				else
				{
					var personalVoiceAssistantIndicatorModel = new BoolPerSideViewModel()
					{
						Name = personalVoiceAssistantIndicatorViewModel.Label,
						RightStatus = BoolPerSideStatus.Disabled,
						LeftStatus = BoolPerSideStatus.Disabled,
						CurrentSide = this.CurrentSide,
						Index = this._personalVoiceAssistantIndicatorIndex
					};
					this.Indicators.Add(personalVoiceAssistantIndicatorModel);
				}
			}
		}

		/// <summary>
		/// Refreshes only when the indeterminate-state adjustment changes to a non-null value; a
		/// change to null triggers no refresh here.
		/// </summary>
		private void CompositeIndicatorViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(CompositeIndicatorViewModel.EnabledAdjustmentWithIndeterminateState) && ((CompositeIndicatorViewModel)sender).EnabledAdjustmentWithIndeterminateState != null)
			{
				this.RefreshIndicators();
			}
		}

		/// <summary>
		/// Stays null until RefreshIndicators completes a full run.
		/// </summary>
		public List<BoolPerSideViewModel> Indicators { get; set; }

		/// <summary>
		/// True when at least one feature-supported instrument passes the check.
		/// </summary>
		private bool GetSupportsFrequencyTranslation()
		{
			return this.FeatureSupportedInstruments.Any(fi => SupportsFrequencyTranslation(fi));
		}

		private bool GetSupportsTinnitus()
		{
			return this.FeatureSupportedInstruments.Any(fi => SupportsTinnitus(fi));
		}

		/// <summary>
		/// Uses All, so every instrument must support directionality. On an empty instrument set,
		/// All returns true.
		/// </summary>
		private bool GetSupportsDirectionality()
		{
			return this.FeatureSupportedInstruments.All(fi => SupportsDirectionality(fi));
		}

		/// <summary>
		/// Always false, so ear-to-ear configuration is reported as unsupported.
		/// </summary>
		private bool GetSupportsEarToEarConfiguration()
		{
			return false;
		}

		/// <summary>
		/// True only for a summarized instrument whose directionality component has a first feature
		/// preset with a non-null DirectionalityMode. A null component gives false through the
		/// null-conditional chain.
		/// </summary>
		private bool SupportsDirectionality(IFittingInstrument fi)
		{
			if (ShouldShowSummary(fi))
			{
				IDirectionalityFeaturePreset preset = ((IHasFeaturePresets<IDirectionalityFeaturePreset>)fi.VirtualHearingAid.GetComponent<IDirectionalityFeature>())?.FeaturePresets[0];
				return preset?.DirectionalityMode != null;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Always true, so adaptive features are reported as supported for any instruments.
		/// </summary>
		private bool GetSupportsAdaptiveFeatures()
		{
			return true;
		}

		/// <summary>
		/// Requires both the summary check and support for the frequency translation component.
		/// </summary>
		private bool SupportsFrequencyTranslation(IFittingInstrument fi)
		{
			return ShouldShowSummary(fi) && fi.VirtualHearingAid.IsComponentSupported<IFrequencyTranslationFeature>();
		}

		/// <summary>
		/// Requires both the summary check and tinnitus support from the instrument's tinnitus
		/// manager.
		/// </summary>
		private bool SupportsTinnitus(IFittingInstrument fi)
		{
			return ShouldShowSummary(fi) && fi.TinnitusManager.IsTinnitusSupported;
		}

		public bool IsEarToEarConfigurationSupported { get; private set; }
		public bool IsTinnitusSupported { get; private set; }
		public bool IsFrequencyTranslationSupported { get; private set; }
		public bool IsDirectionalitySupported { get; private set; }
		public bool IsAdaptiveFeaturesSupported { get; private set; }

		/// <summary>
		/// SetProperty returns true only when the value changes, so repeating the same value does
		/// not push it to the report control or the instrument info objects.
		/// </summary>
		public bool IsReport
		{
			get
			{
				return this.isReport;
			}
			set
			{
				if (SetProperty(ref isReport, value))
				{
					this.UserControlsReportControlViewModel.IsReport = value;
					this.RightInstrumentInfo.IsReport = value;
					this.LeftInstrumentInfo.IsReport = value;
				}
			}
		}

		/// <summary>
		/// Always true, so printing is offered on every instance.
		/// </summary>
		public bool IsPrintAvailable { get { return true; } }

		public ICommand NavigateToMemoriesCommand { get; private set; }
		public ICommand NavigateToIndicatorsCommand { get; private set; }
		public ICommand NavigateToWirelessConfigurationAccessoriesCommand { get; private set; }
		public ICommand NavigateToUserControlSyncingCommand { get; private set; }
		public ICommand NavigateToFrequencyTranslationCommand { get; private set; }
		public ICommand NavigateToTinnitusCommand { get; private set; }
		public ICommand NavigateToCommentsCommand { get; private set; }

		public string RemoteProgrammingToolTip { get; private set; }
	}
}
