/*
 * Runs best-fit and target-match operations on the bound virtual hearing aid and keeps flags
 * current that say whether best fit can run. Each public fit method builds a delegate and passes
 * it to RunBestFit. RunBestFit unloads any loaded custom preset for some modes, mutes the
 * instrument for the run when MNR is supported, and runs a BestFitOperation inside an instrument
 * event transaction. BindToInstrument caches the aid's services and subscribes to its
 * preset-linking, environment and reserve-gain events, and UnbindFromInstrument detaches them all.
 * ReloadCustomPresetIfNecessary restores the custom preset using the identifier that RunBestFit
 * saved.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.AnsiTest;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.BestFit;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.Environments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetMatch;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.FittingLogicCore
{
	public class BestFitter : IBestFitter
	{
		private readonly IFittingInstrument _fittingInstrument;
			private readonly ICloudPresetsManager _cloudPresetsManager;
		private IBestFitService _bestFitService;
		private IMirrorChangesSuppressor _mirrorChangesSuppressor;
		private ITargetMatchService _targetMatchService;
		private ITinnitusTargetMatchService _tinnitusTargetMatchService;
		private IEnvironmentsService _environmentsService;
		private IEnvironmentsFeature _environmentsFeature;
		private IVirtualHearingAid _vha;
		/// <summary>
		/// Identifier of the custom preset that was loaded when a mode that unloads custom presets
		/// last ran. It is null when nothing was loaded and is cleared again after the preset is
		/// reloaded.
		/// </summary>
		private string _currentlyLoadedCustomPresetSnapshotIdentifier;

		/// <summary>
		/// Holds the first reserve-gain answer until ResetReserveGainPromptCache sets it back to
		/// null, so later requests reuse that answer instead of asking again. Null means no answer
		/// has been recorded yet.
		/// </summary>
		public bool? _reserveGainPromptCache;

		/// <summary>
		/// Modes for which RunBestFit unloads the current custom preset and
		/// ReloadCustomPresetIfNecessary may load it back. TargetFitTinnitus, TargetMatchStreaming
		/// and ExitTestModeDuringRead are not listed, so they leave custom presets alone.
		/// </summary>
		private readonly BestFitMode[] _bestFitModesThatRequireCustomPresetUnloading = new[]
		{
			BestFitMode.BestFitAll,
			BestFitMode.BestFitSingle,
			BestFitMode.BestFitInitialize,
			BestFitMode.TargetFitAll,
			BestFitMode.TargetFitSingle,
		};

	    public BestFitter(IFittingInstrument fittingInstrument, ICloudPresetsManager cloudPresetsManager)
		{
			_fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
			// Subscribed before any binding so that switching presets always re-evaluates both
			// availability flags. cloudPresetsManager may be null, and every use of it below is
			// null-conditional.
			_fittingInstrument.CurrentPresetChanged += FittingInstrument_CurrentPresetChanged;
			_cloudPresetsManager = cloudPresetsManager;
			// With no aid yet, the services stay null and both availability flags stay false until
			// BindToInstrument is called with an aid.
			if (_fittingInstrument.VirtualHearingAid != null)
			{
				BindToInstrument(_fittingInstrument.VirtualHearingAid);
			}
		}

		public static string GetUndoTextForBestFitMode(BestFitMode bestFitMode)
		{
			// Looks up the localized undo title through the key mapping below.
			return UITranslator.GetString(GetUndoTextStringKeyForBestFitMode(bestFitMode));
		}

		/// <summary>
		/// Map a BestFitMode to the appropriate string key for undo operations.
		/// </summary>
		/// <param name="bestFitMode">Best fit mode to map from.</param>
		/// <returns>String key to use for undo text generation.</returns>
		public static ProFitStringEnums.ProFitStringKeys GetUndoTextStringKeyForBestFitMode(BestFitMode bestFitMode)
		{
			switch (bestFitMode)
			{
				case BestFitMode.BestFitSingle:
				case BestFitMode.BestFitAll:
				case BestFitMode.BestFitInitialize:
					return ProFitStringEnums.ProFitStringKeys.UndoBestFitAdjustmentsTitle;
				case BestFitMode.TargetFitSingle:
				case BestFitMode.TargetFitAll:
					return ProFitStringEnums.ProFitStringKeys.UndoTargetMatchAdjustmentsTitle;
				case BestFitMode.TargetFitTinnitus:
					return ProFitStringEnums.ProFitStringKeys.UndoTargetMatchTinnitusAdjustmentsTitle;
				case BestFitMode.TargetMatchStreaming:
					return ProFitStringEnums.ProFitStringKeys.UndoStreamTargetMatch;
				// Covers unlisted modes such as ExitTestModeDuringRead, which fall back to the
				// best-fit undo title.
				default:
					return ProFitStringEnums.ProFitStringKeys.UndoBestFitAdjustmentsTitle;
			}
		}

		/// <summary>
		/// Map a BestFitMode to the appropriate SessionAdjustmentCategory for Session Notes.
		/// </summary>
		/// <param name="bestFitMode">Best fit mode to map from.</param>
		/// <returns>SessionAdjustmentCategory to use for logging.</returns>
		public static SessionNotes.SessionAdjustmentCategory GetSessionAdjustmentCategoryForBestFitMode(BestFitMode bestFitMode)
		{
			switch (bestFitMode)
			{
				case BestFitMode.BestFitSingle:
					return SessionNotes.SessionAdjustmentCategory.BestFit;
				case BestFitMode.BestFitAll:
					return SessionNotes.SessionAdjustmentCategory.BestFit;
				case BestFitMode.TargetFitSingle:
					return SessionNotes.SessionAdjustmentCategory.TargetMatch;
				case BestFitMode.TargetFitAll:
					return SessionNotes.SessionAdjustmentCategory.TargetMatch;
				case BestFitMode.TargetFitTinnitus:
					return SessionNotes.SessionAdjustmentCategory.TargetMatchTinnitus;
				case BestFitMode.TargetMatchStreaming:
					return SessionNotes.SessionAdjustmentCategory.TargetMatchStreaming;
				// BestFitInitialize is not listed here, so it maps to Undefined along with every
				// other unlisted mode.
				default:
					return SessionNotes.SessionAdjustmentCategory.Undefined;
			}
		}

		/// <summary>
		/// Map a BestFitMode to the appropriate SessionNotesFeature for Session Notes.
		/// </summary>
		/// <param name="bestFitMode">Best fit mode to map from.</param>
		/// <returns>SessionNotesFeature to use for logging.</returns>
		public static SessionNotes.SessionNotesFeature GetSessionNotesFeatureForBestFitMode(BestFitMode bestFitMode)
		{
			switch (bestFitMode)
			{
				case BestFitMode.TargetFitTinnitus:
					return SessionNotes.SessionNotesFeature.Tinnitus;
				case BestFitMode.TargetMatchStreaming:
					return SessionNotes.SessionNotesFeature.AudioStreaming;
				default:
					return SessionNotes.SessionNotesFeature.GlobalAdjustments;
			}
		}

		/// <summary>
		/// requiresValidTarget, forceUseOfReserveGain and generateTargetOverride are passed
		/// unchanged to BestFitOperation. Only TargetMatchStreaming supplies an override, which it
		/// uses to provide the streaming target. The delegate receives the aid, the target and the
		/// other side's AC audiogram curve.
		/// </summary>
		private void RunBestFit(
			BestFitMode bestFitMode,
			bool requiresValidTarget,
			bool forceUseOfReserveGain,
			BestFitOperation.BestFitDelegate bestFitImpl,
			Func<ITarget> generateTargetOverride = null)
		{
			if (_bestFitModesThatRequireCustomPresetUnloading.Contains(bestFitMode))
			{
				// Saved before unloading so ReloadCustomPresetIfNecessary can restore the same
				// preset. It becomes null when CloudInformation is null.
				_currentlyLoadedCustomPresetSnapshotIdentifier = _fittingInstrument.CloudInformation?.CurrentlyLoadedCustomPresetSnapshotIdentifier;
				_cloudPresetsManager?.UnloadCustomPreset(_fittingInstrument.CloudInformation, null, true);
			}

			var shouldMuteDuringBestFit = FeatureUtils.SupportsMNR(_fittingInstrument.VirtualHearingAid);
			// True when the instrument is currently not muted. Example: an unmuted, MNR-capable
			// aid gives true, so it is muted for the run and the finally block sets it back to
			// unmuted (false). If the aid was already muted, neither step runs and the mute is
			// left as it was.
			var isInstrumentMuted = !_fittingInstrument.MuteSideManager.InstrumentMuted;
			using (_fittingInstrument.CreateEventTransaction())
			{
				try
				{
					if (shouldMuteDuringBestFit && isInstrumentMuted)
					{
						_fittingInstrument.MuteSideManager.SetMuteState(true, false);
					}

					var bestFitOperation = new BestFitOperation(this, bestFitMode, requiresValidTarget, forceUseOfReserveGain, bestFitImpl, generateTargetOverride);
					(_fittingInstrument as FittingInstrument).NotifyBestFitRequested();
					bestFitOperation.Run(_fittingInstrument);
				}
				finally
				{
					// Runs inside the event transaction even if the operation throws, so the
					// instrument is unmuted before the transaction is disposed.
					if (shouldMuteDuringBestFit && isInstrumentMuted)
					{
						_fittingInstrument.MuteSideManager.SetMuteState(!isInstrumentMuted, true);
					}
				}
			}
		}

		public void BestFitSingle(bool isBinauralBestFit, Guid? binauralGuid)
		{
			// Read before the fit so that the level in effect now can be written back after the
			// best-fit service has run.
			var experienceLevel = GetFinalGainExperience();

			RunBestFit(BestFitMode.BestFitSingle, true, false, (vha, target, otherSideACAudiogramCurve) =>
		{
		    // A binaural fit uses the BilateralMpoBoost context; any other fit uses Monaural.
		    var targetMatchContext = isBinauralBestFit ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural;
		    _bestFitService.ApplyBestFitAndEnvironmentSingle(
		        _fittingInstrument.CurrentPresetIndex,
		        target,
		        targetMatchContext,
		        GeneralAccessUserPreferencesFacade.GetBestFitPreferences(),
		        binauralGuid);
		    // Writes the captured level back into manual gain acclimation once the best-fit
		    // service has finished.
		    ApplyExperienceLevel(experienceLevel);
		});
	}

	public void BestFitAll(bool isBinauralBestFit, Guid? binauralGuid)
	{
		var experienceLevel = GetFinalGainExperience();

		RunBestFit(BestFitMode.BestFitAll, true, false, (vha, target, otherSideACAudiogramCurve) =>
		{
		    var targetMatchContext = isBinauralBestFit ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural;

		    // Same as BestFitSingle, except that it applies to all presets, so no preset index is
		    // passed.
		    _bestFitService.ApplyBestFitAndEnvironmentsAll(target, targetMatchContext, GeneralAccessUserPreferencesFacade.GetBestFitPreferences(), binauralGuid);
		    ApplyExperienceLevel(experienceLevel);
		});
	}

		public void InitialExperienceLevelBestFit(bool enableMpoBoost, bool setEnvironmentsToDefaults = true, Guid? binauralGuid = null)
		{
			// A valid target is not required, and reserve gain is forced on for this
			// initialization.
			RunBestFit(BestFitMode.BestFitInitialize, false, true, (vha, target, otherSideACAudiogramCurve) =>
			{
				// Mirror-change suppression covers the environment defaults, the MPO boost and the
				// experience level together.
				using (_mirrorChangesSuppressor.BeginSuppressMirrorChangesTransaction())
				{
					if (setEnvironmentsToDefaults)
					{
						var targetMatchContext = binauralGuid.HasValue ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural;
						var patientFeatures = vha.GetComponent<IPatientInformationFeature>();
						_bestFitService.ApplyBestFitAndInitializeEnvironmentsToDefaults(target, targetMatchContext, GeneralAccessUserPreferencesFacade.GetBestFitPreferences(), patientFeatures.PatientAgeGroup, binauralGuid);
					}

					if (enableMpoBoost)
					{
						var mecoFeature = vha?.GetComponent<IMecoFeature>();
						// The MPO boost is set only when both the MECO component and its boost
						// adjustment exist.
						if (mecoFeature?.IsMpoBoostEnabled != null)
						{
							mecoFeature.IsMpoBoostEnabled.Position = true;
						}
					}

					var userPreferences = new TargetAccessUserPreferencesFacade();
					// Ignores the current acclimation settings. If the experience manager is
					// unsupported the level is Experienced, and an Unknown preference also becomes
					// Experienced.
					GainExperience experienceLevel = BirthDateManager.IsExperienceManagerSupported() ? userPreferences.DefaultExperienceManagerLevel : GainExperience.Experienced;
					experienceLevel = experienceLevel == GainExperience.Unknown ? GainExperience.Experienced : experienceLevel;

					ApplyExperienceLevel(experienceLevel);
				}
			});
		}

		public void InitialFitAll(GainExperience initialExperinceLevel)
		{
			// Uses the level the caller passes instead of GetFinalGainExperience, and always uses
			// the bilateral context without a binaural identifier.
			RunBestFit(BestFitMode.BestFitAll, true, false, (vha, target, otherSideACAudiogramCurve) =>
			{
				_bestFitService.ApplyBestFitAndEnvironmentsAll(target, TargetMatchContext.BilateralMpoBoost, GeneralAccessUserPreferencesFacade.GetBestFitPreferences());
				ApplyExperienceLevel(initialExperinceLevel);
			});
		}

		public void BestFitSimulationInitialize(bool isBinaural, Guid? binauralGuid, PatientAgeGroup patientAgeGroup)
		{
			var experienceLevel = GetFinalGainExperience();
			RunBestFit(BestFitMode.BestFitInitialize, false, true, (vha, target, otherSideACAudiogramCurve) =>
			{
				var indicatorsFeature = vha?.GetComponent<IIndicatorsFeature>();
				// The speech language is filled in only when it is None, so an existing choice is
				// kept. A missing indicators feature makes the comparison false, and nothing is
				// set.
				if (indicatorsFeature?.SpeechLanguageAdjustment.Position == IndicatorSpeechLanguage.None)
				{
					indicatorsFeature.SpeechLanguageAdjustment.Position = new GeneralTabUserPreferencesFacade().VoiceLanguage.IndicatorSpeechLanguage;
				}

				var targetMatchContext = isBinaural ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural;

				_bestFitService.ApplyBestFitAndInitializeEnvironmentsToDefaults(target, targetMatchContext, GeneralAccessUserPreferencesFacade.GetBestFitPreferences(), patientAgeGroup, binauralGuid);

				ApplyExperienceLevel(experienceLevel);
			});
		}

		public void TargetMatchSingle(bool isBinaural, Guid? binauralGuid)
		{
		    var experienceLevel = GetFinalGainExperience();

		    RunBestFit(BestFitMode.TargetFitSingle, true, false, (vha, target, otherSideACAudiogramCurve) =>
		    {
		        var targetMatchContext = isBinaural ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural;
		        // Matches only the current preset; the environment offsets are then applied again
		        // for that same preset.
		        _targetMatchService.MatchResponseToTarget(_fittingInstrument.CurrentPresetIndex, target, TargetMatchPurpose.Default, targetMatchContext, binauralGuid);
		        // After applying target match, quietly slam the environment's offsets back to the expected results.
		        // This is necessary because the RealEar engine does this behind the scenes, ignoring the Environment feature, and we need to get things back in line as the
		        // environment feature expects.
		        _environmentsService.ForceEnvironmentAndApplyOffsets(_fittingInstrument.CurrentPresetIndex, _environmentsFeature.FeaturePresets[_fittingInstrument.CurrentPresetIndex].Environment.Position, false);
		        ApplyExperienceLevel(experienceLevel);
		    });
		}

		public void TargetMatchAll(bool isBinaural, Guid? binauralGuid)
		{
		    var experienceLevel = GetFinalGainExperience();

		    RunBestFit(BestFitMode.TargetFitAll, true, false, (vha, target, otherSideACAudiogramCurve) =>
		    {
		        // The three nested transactions suppress model-change events, serialization and
		        // preset linking for the whole batch. They close before the experience level is
		        // applied.
		        using (vha.GetComponent<IModelingResponseService>().ModelChangedEventSuppressor.BeginTransaction())
		        using (vha.SerializationOrchestrator.BeginSerializationTransaction())
		        using (vha.GetComponent<IPresetLinkingSuppression>().BeginPresetLinkingSuppressionTransaction(false, true))
		        {
		            // Only the star normal preset is target-matched. Every other visible preset
		            // just has its environment offsets applied again.
		            var starNormalIndex = vha.GetStarNormalPresetIndex();
		            var targetMatchContext = isBinaural ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural;
		            _targetMatchService.MatchResponseToTarget(starNormalIndex, target, TargetMatchPurpose.Default, targetMatchContext, binauralGuid);

		            var visiblePresets = vha.GetVisiblePresetIndicesForInstrument().Where(p => p != starNormalIndex);
		            foreach (var index in visiblePresets)
		            {
		                // Quietly slam the environment's offsets back to the expected results - see comment above in TargetMatchSingle
		                _environmentsService.ForceEnvironmentAndApplyOffsets(index, _environmentsFeature.FeaturePresets[index].Environment.Position);
		            }

		            // The streaming input is matched only when the instrument can provide a
		            // streaming target.
		            var streamingTarget = _fittingInstrument.GetStreamingTarget();

		            if (streamingTarget != null)
		            {
		                _targetMatchService.MatchResponseToTarget(MecoModelInputSource.Streaming, streamingTarget, TargetMatchPurpose.Default, targetMatchContext, binauralGuid);
		            }
		        }

		        ApplyExperienceLevel(experienceLevel);
		    });
		}

		public void TargetMatchTinnitus()
		{
			// Tinnitus matching uses the audiogram for the current preset and leaves the
			// experience level untouched.
			RunBestFit(BestFitMode.TargetFitTinnitus, true, false, (vha, target, otherSideACAudiogramCurve) =>
			{
				_tinnitusTargetMatchService.MatchTinnitusBandsUsingAudiogram(_fittingInstrument.CurrentPresetIndex);
			});
		}

		public void TargetMatchStreaming(bool isBinaural, Guid? binauralGuid)
		{
			RunBestFit(BestFitMode.TargetMatchStreaming, true, false, (vha, target, otherSideACAudiogramCurve) =>
			{
				// The target comes from the GetStreamingTarget override. The target-match service
				// is fetched from the aid passed to the delegate, not from the cached field.
				vha.GetComponent<ITargetMatchService>().MatchResponseToTarget(MecoModelInputSource.Streaming, target, TargetMatchPurpose.Default, isBinaural ? TargetMatchContext.BilateralMpoBoost : TargetMatchContext.Monaural, binauralGuid);
			}, _fittingInstrument.GetStreamingTarget);
		}

		public event EventHandler<BestFitStartingEventArgs> BestFitStarting;
		internal void FireBestFitStarting(BestFitStartingEventArgs args)
		{
			BestFitStarting?.Invoke(this, args);
		}

		public event EventHandler<BestFitCompleteEventArgs> BestFitComplete;
		internal void FireBestFitComplete(BestFitCompleteEventArgs args)
		{
			BestFitComplete?.Invoke(this, args);
		}

		/// <summary>
		/// Both handlers take the answer by ref. They are consulted in
		/// TargetMatchService_ChangingReserveGainEvent after the preference and the cached answer.
		/// </summary>
		public event BooleanUserInputEventHandler NeedsPermissionToModifyReserveGain;
		public event BooleanUserInputEventHandler OperationOverrideUseOfReserveGain;

		public void ResetReserveGainPromptCache()
		{
			// After a reset, the next reserve-gain request is resolved again from scratch.
			_reserveGainPromptCache = null;
		}

		/// <summary>
		/// The answer is chosen in this order: the no-prompt preference, then the cached answer,
		/// then the override handler, then the permission handler, and finally a refusal.
		/// </summary>
		private void TargetMatchService_ChangingReserveGainEvent(object sender, ChangingReserveGainEventArgs e)
		{
			var prefs = new TargetAccessUserPreferencesFacade();
			if (prefs.ModifyReserveGainWithoutPrompting)
			{
				e.AllowReserveGainToChange = true;
			}
			else if (_reserveGainPromptCache.HasValue)
			{
				e.AllowReserveGainToChange = _reserveGainPromptCache.Value;
			}
			// Check if we're doing this as a fitting instrument operation with override
			else if (OperationOverrideUseOfReserveGain != null)
			{
				// Seeded with the incoming value so a handler that does not change it leaves the
				// answer unchanged.
				var allowReserveGainToChange = e.AllowReserveGainToChange;
				OperationOverrideUseOfReserveGain?.Invoke(ref allowReserveGainToChange);
				e.AllowReserveGainToChange = allowReserveGainToChange;
			}
			else if (NeedsPermissionToModifyReserveGain != null)
			{
				var needsPermissionToModifyReserveGain = e.AllowReserveGainToChange;
				// Dispatcher.Invoke blocks until the handler returns on the UI thread, so the
				// answer is known before the event completes.
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					NeedsPermissionToModifyReserveGain?.Invoke(ref needsPermissionToModifyReserveGain);
				});

				e.AllowReserveGainToChange = needsPermissionToModifyReserveGain;
			}
			else
			{
				e.AllowReserveGainToChange = false; // Nobody's listening for us to change it, so we aren't going to change it.
			}

			// Caches whichever answer was chosen, including the one taken from the preference.
			// Example: if the user allows the change once, later requests get true without a
			// prompt until a reset.
			if (!_reserveGainPromptCache.HasValue)
			{
				_reserveGainPromptCache = e.AllowReserveGainToChange;
			}
		}

		private void FittingInstrument_CurrentPresetChanged(object sender, EventArgs e)
		{
			EvaluateBestFitAllAvailableState();
			EvaluateBestFitSingleAvailableState();
		}

		private void EvaluateBestFitSingleAvailableState()
		{
			// False whenever no best-fit service is bound.
			BestFitSingleAvailable = _bestFitService?.CanExecuteBestFit(_fittingInstrument.CurrentPresetIndex) ?? false;
		}

		public bool BestFitSingleAvailable
		{
			get => _bestFitSingleAvailable;
			private set
			{
				if (_bestFitSingleAvailable != value)
				{
					_bestFitSingleAvailable = value;
					BestFitSingleAvailableChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private bool _bestFitSingleAvailable;
		private bool _bestFitAllAvailable;

		public event EventHandler BestFitSingleAvailableChanged;

		private void EvaluateBestFitAllAvailableState()
		{
			// Example: on an enabled preset that holds a custom preset, the flag is false. With no
			// aid bound, it is also false.
			BestFitAllAvailable = _vha != null && _vha.IsPresetEnabled(_fittingInstrument.CurrentPresetIndex) && !_vha.IsCustomPreset(_fittingInstrument.CurrentPresetIndex);
		}

		public bool BestFitAllAvailable
		{
			get => _bestFitAllAvailable;
			private set
			{
				if (_bestFitAllAvailable != value)
				{
					_bestFitAllAvailable = value;
					BestFitAllAvailableChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler BestFitAllAvailableChanged;

		public bool TargetMatchTinnitusAvailable
		{
			get
			{
				// The tinnitus stimulus is checked even when no service is bound; a missing
				// service makes the whole result false.
				return _fittingInstrument.TinnitusManager.IsStimulusEnabled(_fittingInstrument.CurrentPresetIndex) && (_tinnitusTargetMatchService?.CanExecuteTinnitusTargetMatch(_fittingInstrument.CurrentPresetIndex) ?? false);
			}
		}

		internal void BindToInstrument(IVirtualHearingAid vha)
		{
			// Detaches from the previous aid before switching, so handlers from the old aid's
			// features no longer fire here.
			if (_vha != null)
			{
				_bestFitService = null;
				_mirrorChangesSuppressor = null;
				_environmentsService = null;

				if (_targetMatchService != null)
				{
					_targetMatchService.ChangingReserveGainEvent -= TargetMatchService_ChangingReserveGainEvent;
					_targetMatchService = null;
				}

				_tinnitusTargetMatchService = null;
				var plf = _vha.GetComponent<IPresetLinkingFeature>();
				foreach (int presetIndex in _vha.PresetConfiguration.FittingPresets)
				{
					plf.FeaturePresets[presetIndex].IsPresetLinked.PositionChanged -= IsPresetLinked_PositionChanged;
				}

				if (_environmentsFeature != null)
				{
					foreach (int presetIndex in _vha.PresetConfiguration.FittingPresets)
					{
						_environmentsFeature.FeaturePresets[presetIndex].Environment.PositionChanged -= Environment_PositionChanged;
					}

					_environmentsFeature = null;
				}
			}

			_vha = vha;

			if (_vha != null)
			{
				_bestFitService = vha.GetComponent<IBestFitService>();
				_mirrorChangesSuppressor = vha.GetComponent<IMirrorChangesSuppressor>();
				_environmentsService = vha.GetComponent<IEnvironmentsService>();
				_environmentsFeature = vha.GetComponent<IEnvironmentsFeature>();
				_targetMatchService = vha.GetComponent<ITargetMatchService>();
				_targetMatchService.ChangingReserveGainEvent += TargetMatchService_ChangingReserveGainEvent;
				_tinnitusTargetMatchService = vha.GetComponent<ITinnitusTargetMatchService>();
				var plf = _vha.GetComponent<IPresetLinkingFeature>();
				// These subscriptions mirror the unsubscribe loops above, so rebinding the same
				// aid does not leave duplicate handlers.
				foreach (int presetIndex in vha.PresetConfiguration.FittingPresets)
				{
					plf.FeaturePresets[presetIndex].IsPresetLinked.PositionChanged += IsPresetLinked_PositionChanged;
					_environmentsFeature.FeaturePresets[presetIndex].Environment.PositionChanged += Environment_PositionChanged;
				}
			}

			// Runs after every binding; binding null therefore sets both flags to false.
			EvaluateBestFitAllAvailableState();
			EvaluateBestFitSingleAvailableState();
		}

		internal void UnbindFromInstrument()
		{
			// Removes the preset-change handler the constructor added, then releases all services
			// and feature subscriptions.
			_fittingInstrument.CurrentPresetChanged -= FittingInstrument_CurrentPresetChanged;

			BindToInstrument(null);
		}

		private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
		{
			EvaluateBestFitSingleAvailableState();
			EvaluateBestFitAllAvailableState();
		}

		private void IsPresetLinked_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
		{
			// Linking changes affect only single best fit, so only that flag is re-evaluated.
			EvaluateBestFitSingleAvailableState();
		}

		/// <summary>
		/// Get the user's final gain experience.
		/// </summary>
		/// <returns>The user's final gain experience.</returns>
		private GainExperience GetFinalGainExperience()
		{
			var gainAcclimationFeature = _fittingInstrument.VirtualHearingAid.GetComponent<IGainAcclimationFeature>();
			var userPreferences = new TargetAccessUserPreferencesFacade();
			// An enabled experience manager takes precedence over both automatic and manual
			// acclimation.
			if (userPreferences.IsExperienceManagerEnabled)
			{
				GainExperience experienceLevel = BirthDateManager.IsExperienceManagerSupported() ? userPreferences.DefaultExperienceManagerLevel : GainExperience.Experienced;
				return experienceLevel == GainExperience.Unknown ? GainExperience.Experienced : experienceLevel;
			}

			if (gainAcclimationFeature.IsInAutomaticMode)
			{
				// Only starting levels 1 and 2 are mapped; any other value throws, which aborts
				// the fit method before RunBestFit is reached.
				switch (gainAcclimationFeature.AutomaticGainAcclimation.StartingLevel.Position)
				{
					case 1: return GainExperience.Novice;
					case 2: return GainExperience.Familiar;
					default: throw new InvalidOperationException("Not sure how to handle AutomaticGainAcclimation.StartingLevel of " + gainAcclimationFeature.AutomaticGainAcclimation.StartingLevel.Position);
				}
			}
			// If the manual level is Unknown, Experienced is returned instead.
			GainExperience experienceLevel2 = gainAcclimationFeature.ManualGainAcclimation.ExperienceLevel.Position;
			return experienceLevel2 != GainExperience.Unknown ? experienceLevel2 : GainExperience.Experienced;
		}

		private void ApplyExperienceLevel(GainExperience experienceLevel)
		{
			// Sets the level in the manual acclimation settings, whatever mode the feature is in.
			_fittingInstrument.VirtualHearingAid.GetComponent<IGainAcclimationFeature>().ManualGainAcclimation.ExperienceLevel.Position = experienceLevel;
		}

		public async Task ExitTestModeDuringReadAsync()
		{
			// The ANSI test exit runs synchronously inside the delegate, so it completes within
			// the event transaction.
			RunBestFit(BestFitMode.ExitTestModeDuringRead, false, false, (vha, target, otherSideACAudiogramCurve) =>
			{
				try
				{
					// If the controller, the hearing-aid controller or the ANSI service is
					// missing, the chain does nothing.
					_fittingInstrument.MarketedHearingAidController?.HearingAidController?.GetComponent<IAnsiTestService>()?.ExitTestModeDuringReadAsync(target)?.AwaitSynchronously();
				}
				catch (Exception ex)
				{
					// The exception is logged and then rethrown, so it propagates out of
					// RunBestFit and the preset activation below is skipped.
					BasicLogManager.GetLogger(typeof(BestFitter))?.Error($@"Caught {ex.Message} in the best fit delegate during ExitTestModeDuringReadAsync.", ex);
					throw;
				}
			});

			// Runs only after RunBestFit has returned. ConfigureAwait(false) lets the continuation
			// run off the captured context.
			await _fittingInstrument
				.SideCommServices
				.GetInterface<IFittingInstrumentActivatePresetServices>()
				.AttemptActivateCurrentPresetAsync(null)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Many Bestfits change state that can't be cleanly undone, so we just unload custom presets while doing it.
		/// This reloads the custom preset that was unloaded for the given mode, if there was one.
		/// </summary>
		/// <param name="bestFitMode">Mode for this bestfit operation.</param>
		public void ReloadCustomPresetIfNecessary(BestFitMode bestFitMode)
		{
			// Reloads only for modes that unload custom presets and only when an identifier was
			// saved.
			if (_bestFitModesThatRequireCustomPresetUnloading.Contains(bestFitMode)
				&& _currentlyLoadedCustomPresetSnapshotIdentifier != null)
			{
				_cloudPresetsManager?.LoadCustomPreset(_fittingInstrument.CloudInformation, null, FittingInstrumentCloudInformation.GetParameterIdentifierIgnoredForCustomPresetLoad(_vha), null, _currentlyLoadedCustomPresetSnapshotIdentifier, "EmptyCustomPreset");
				// Cleared so that a second call for the same run does not load the preset again.
				_currentlyLoadedCustomPresetSnapshotIdentifier = null;
			}
		}
	}
}
