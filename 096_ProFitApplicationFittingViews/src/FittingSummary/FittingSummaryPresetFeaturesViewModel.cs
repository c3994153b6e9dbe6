/*
 * Builds the rows of a fitting summary table that shows preset-related features for the fitted
 * instruments. The constructor computes the support flags once. Each activation subscribes to
 * directionality and environment-position changes and rebuilds a fixed list of feature groups.
 * Every refresh turns each group into a data group holding one row per supported feature, and each
 * row holds a header item followed by items read from the right and left virtual hearing aids.
 * Unsupported features produce no row, and groups left without rows are dropped. A change to the
 * comfort-class adjustments replaces only the directionality row, and deactivation removes the
 * same handlers.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FrequencyTranslation;
using ProFit.Application.FittingViews.FittingSummary.PresetFeatures;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingSummary
{
	/// <summary>
	/// View Model for preset features memory component
	/// </summary>
	/// <seealso cref="FittingSummaryPresetFeaturesViewModel" />
	public class FittingSummaryPresetFeaturesViewModel: AdjustmentFittingViewModel
	{
		/// <summary>
		/// Parent summary view model, used for navigation commands and for deciding whether an
		/// instrument's summary is shown.
		/// </summary>
		internal FittingSummaryViewModel ParentViewModel { get; }
		/// <summary>
		/// Shared sound manager view model: the feature objects read from it, several support
		/// checks depend on it, and activation toggles its IsActive state.
		/// </summary>
		private readonly SoundManagerViewModel _soundManagerViewModel;
		/// <summary>
		/// Null until the first SetActive; RefreshPresetData reads it only while IsActive is true.
		/// </summary>
		private IEnumerable<FittingSummaryPresetFeatureGroup> _featureGroups;

		/// <inheritdoc />
		public FittingSummaryPresetFeaturesViewModel(IFittingViewModelContext context, FittingSummaryViewModel parentViewModel, SoundManagerViewModel soundManagerViewModel) : base(context)
		{
			ParentViewModel = parentViewModel;
			_soundManagerViewModel = soundManagerViewModel;
			// The support flags are evaluated once here, so a later change in instrument
			// capabilities is not reflected until a new instance is created.
			PresetFeatureData = new ObservableCollection<PresetFeatureDataGroup>();
			IsAdaptiveFeaturesSupported = GetSupportsAdaptiveFeatures();
			IsDirectionalitySupported = GetSupportsDirectionality();
			IsTinnitusSupported = GetSupportsTinnitus();
			IsFrequencyTranslationSupported = GetSupportsFrequencyTranslation();
			IsCrosSupported = GetSupportsCros();
		}

		/// <inheritdoc />
		public bool IsAdaptiveFeaturesSupported { get; }

		/// <inheritdoc />
		public bool IsDirectionalitySupported { get; }

		/// <inheritdoc />
		public bool IsTinnitusSupported { get; }

		/// <inheritdoc />
		public bool IsFrequencyTranslationSupported { get; }

		/// <inheritdoc />
		public bool IsCrosSupported { get; }

		/// <summary>Gets the preset feature data.</summary>
		public ObservableCollection<PresetFeatureDataGroup> PresetFeatureData { get; }

		/// <inheritdoc />
		protected override void SetActive()
		{
			_soundManagerViewModel.IsActive = true;
			// The handler is attached only when directionality is supported; SetInactive uses the
			// same check, so it detaches only what was attached here.
			if (IsFeatureSupported(FittingSummaryPresetFeature.DirectionalityType))
			{
				_soundManagerViewModel.DirectionalityModeClass.PropertyChanged += DirectionalityClass_PropertyChanged;
			}
			// Subscribes to position changes of every environment preset on each side, so that
			// reordering environments triggers a full refresh of the table.
			foreach (var side in new SideHelper(SupportedSide).SingleDormerex2SideIterator)
			{
				if (GetInstrument(side).VirtualHearingAid?.GetEnvironmentsFeature() is IEnvironmentsFeature environmentsFeature)
				{
					foreach (var featurePreset in environmentsFeature.FeaturePresets)
					{
						featurePreset.Environment.PositionChanged += Environment_PositionChanged;
					}
				}
			}

			// The groups are rebuilt on every activation, producing new feature objects that
			// reflect the sound manager's current sound classes and enhancement support.
			_featureGroups = BuildFeatureGroups();

			// The feature groups are in place before base.SetActive runs, because
			// RefreshPresetData iterates _featureGroups whenever IsActive is true.
			base.SetActive();
		}

		/// <inheritdoc />
		protected override void SetInactive()
		{
			// Mirrors SetActive: it deactivates the sound manager and detaches exactly the
			// handlers that activation attached, walking the same sides and presets.
			_soundManagerViewModel.IsActive = false;
			if (IsFeatureSupported(FittingSummaryPresetFeature.DirectionalityType))
			{
				_soundManagerViewModel.DirectionalityModeClass.PropertyChanged -= DirectionalityClass_PropertyChanged;
			}
			foreach (var side in new SideHelper(SupportedSide).SingleDormerex2SideIterator)
			{
				if (GetInstrument(side).VirtualHearingAid?.GetEnvironmentsFeature() is IEnvironmentsFeature environmentsFeature)
				{
					foreach (var featurePreset in environmentsFeature.FeaturePresets)
					{
						featurePreset.Environment.PositionChanged -= Environment_PositionChanged;
					}
				}
			}

			base.SetInactive();
		}

		/// <inheritdoc />
		protected override void RefreshAdjustmentViewModels()
		{
			RefreshPresetData();
		}

		/// <summary>
		/// Any environment position change rebuilds every group, not just the memories row.
		/// </summary>
		private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
		{
			RefreshPresetData();
		}

		private void DirectionalityClass_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Ignores notifications without a property name, so a "refresh all" notification does
			// not trigger a row update.
			if (propertyChangedEventArgs == null || string.IsNullOrWhiteSpace(propertyChangedEventArgs.PropertyName))
			{
				return;
			}

			// Only comfort-class adjustment changes matter here; the directionality row is
			// replaced in place rather than rebuilding the whole table.
			if (string.Equals(propertyChangedEventArgs.PropertyName, "ComfortClassAdjustments", StringComparison.InvariantCulture))
			{
				RefreshASpecificPresetFeature(FittingSummaryPresetFeature.DirectionalityType);
			}
		}

		private void RefreshPresetData()
		{
			// The collection is cleared first, so while inactive the table ends up empty but the
			// change notification below is still raised.
			PresetFeatureData.Clear();
			if (IsActive)
			{
				foreach (var group in _featureGroups)
				{
					var presetGroup = BuildPresetGroup(group);
					if (presetGroup != null)
					{
						PresetFeatureData.Add(presetGroup);
					}
				}
			}

			// Raised after every refresh, including the inactive case, so bindings re-read the
			// whole collection.
			RaisePropertyChanged(nameof(PresetFeatureData));
		}

		private PresetFeatureDataGroup BuildPresetGroup(FittingSummaryPresetFeatureGroup group)
		{
			// The group containing the PresetEnvironments feature (the memories group) is marked
			// as the header group.
			var returnValue = new PresetFeatureDataGroup
			{
				Rows = new ObservableCollection<PresetFeatureDataRow>(),
				AutomationLabel = group.AutomationLabel,
				NavigationCommand = group.NavigationCommand,
				NavigationToolTip = group.NavigationToolTip,
				IsHeader = group.Any(f => f.PresetFeature == FittingSummaryPresetFeature.PresetEnvironments)
			};

			foreach (var feature in group)
			{
				var row = BuildFeatureRow(feature);
				if (row != null)
				{
					returnValue.Rows.Add(row);
				}
			}

			// A group whose features are all unsupported is dropped. For example, the tinnitus
			// group disappears when no shown instrument supports tinnitus.
			if (!returnValue.Rows.Any())
			{
				return null;
			}

			return returnValue;
		}

		private void RefreshASpecificPresetFeature(FittingSummaryPresetFeature feature)
		{
			// Finds the group holding the feature, takes that feature object as a template, and
			// builds one fresh row from it.
			var featureGroup = GetFeatureGroup(feature);
			var templateFeature = featureGroup.FirstOrDefault(f => f.PresetFeature == feature);
			var newPresetFeatureData = BuildFeatureRow(templateFeature);

			foreach (var group in PresetFeatureData)
			{
				// When no row in this group matches, FirstOrDefault yields null and IndexOf
				// returns -1, so the group is skipped. Assigning by index replaces the single row
				// and keeps the others in place.
				var indexOfReplacementRow = group.Rows.IndexOf(group.Rows.FirstOrDefault(f => f.MemoryFeature == feature));
				if (indexOfReplacementRow != -1)
				{
					group.Rows[indexOfReplacementRow] = newPresetFeatureData;
				}
			}
		}

		private PresetFeatureDataRow BuildFeatureRow(IFittingSummaryPresetFeature feature)
		{
			// Unsupported features yield null, and callers skip null rows when building groups.
			if (!IsFeatureSupported(feature.PresetFeature))
			{
				return null;
			}

			var returnValue = new PresetFeatureDataRow { MemoryFeature = feature.PresetFeature };
			var headerData = feature.GetHeaderData();
			// The header item is always first, followed by the per-aid items; the right aid is
			// passed before the left.
			var items = new List<PresetFeatureDataItem> { headerData };
			items.AddRange(feature.GetPresetFeatureDataItems(RightFI.VirtualHearingAid, LeftFI.VirtualHearingAid));
			returnValue.Items = items;
			return returnValue;
		}

		/// <summary>
		/// Returns the first group containing the feature, or null when no group has it.
		/// </summary>
		private FittingSummaryPresetFeatureGroup GetFeatureGroup(FittingSummaryPresetFeature feature)
		{
			foreach (var group in _featureGroups)
			{
				if (group.Any(x => x.PresetFeature == feature))
				{
					return group;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds the preset feature groups for the current product.
		/// </summary>
		private IEnumerable<FittingSummaryPresetFeatureGroup> BuildFeatureGroups()
		{
			// A single label, built from a translated header format with the winning comfort-class
			// synonym inserted, is shared by all sound-manager groups below.
			var soundManagerLabel = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FittingSummaryPresetDirectionalityHeader), FittingDataManager.GetWinningTranslatedSynonym(Synonyms.Comfort_class, false));
			var features = new List<FittingSummaryPresetFeatureGroup>
			{
				new FittingSummaryPresetFeatureGroup(ParentViewModel.NavigateToMemoriesCommand, UITranslator.GetString(ProFitStringKeys.Memories), "Memories")
				{
					new EnvironmentsPresetFeature(this)
				},
				new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToCros), UITranslator.GetString(ProFitStringKeys.Cros), "Cros")
				{
					new CrosPresetFeature(this)
				},
				new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToFrequencyTranslation), UITranslator.GetString(ProFitStringKeys.FrequencyTranslationName), "SpectralIq")
				{
					new FrequencyTranslationPresetFeature(this)
				},
				new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToSoundManager), soundManagerLabel, "Directionality")
				{
					new DirectionalityTypePresetFeature(this, _soundManagerViewModel),
					new SpatialAdaptationPresetFeature(this, _soundManagerViewModel)
				},
				new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToSoundManager), soundManagerLabel, "FastCompressor")
				{
					new FastCompressorPresetFeature(this, _soundManagerViewModel)
				}
			};

			// A null sound manager counts as no sound-enhancement support and takes the else
			// branch. The two branches differ in which comfort-class features appear and how they
			// are grouped: the enhancement branch adds binaural and monaural noise reduction and
			// transient noise reduction, and the other branch adds VoiceIq and puts Music in its
			// own group.
			if (_soundManagerViewModel?.IsSoundEnhancementSupported ?? false)
			{
				features.AddRange(
				[
					new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToSoundManager), soundManagerLabel, "SoundEnhancement")
					{
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.BinauralNoiseReduction, _soundManagerViewModel), FittingSummaryPresetFeature.BinauralNoiseReduction, "SoundEnhancement"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.MonauralNoiseReduction, _soundManagerViewModel), FittingSummaryPresetFeature.MonauralNoiseReduction, "SoundEnhancement"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Quiet, _soundManagerViewModel), FittingSummaryPresetFeature.Quiet, "SoundEnhancement")
					},
					new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToSoundManager), soundManagerLabel, "Comfort")
					{
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.TransientNoiseReduction, _soundManagerViewModel), FittingSummaryPresetFeature.TransientNoiseReduction, "Comfort"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Wind, _soundManagerViewModel), FittingSummaryPresetFeature.Wind, "Comfort"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Machine, _soundManagerViewModel), FittingSummaryPresetFeature.Machine, "Comfort"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Music, _soundManagerViewModel), FittingSummaryPresetFeature.Music, "Comfort"),
					}
				]);
			}
			else
			{
				features.AddRange(
				[
					new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToSoundManager), soundManagerLabel, "Music")
					{
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Music, _soundManagerViewModel), FittingSummaryPresetFeature.Music, "Comfort")
					},
					new FittingSummaryPresetFeatureGroup(GetNavigationCommand(commands => commands.NavigateToSoundManager), soundManagerLabel, "Comfort")
					{
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.VoiceIq, _soundManagerViewModel), FittingSummaryPresetFeature.VoiceIq, "Comfort"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Wind, _soundManagerViewModel), FittingSummaryPresetFeature.Wind, "Comfort"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Machine, _soundManagerViewModel), FittingSummaryPresetFeature.Machine, "Comfort"),
						new ComfortClassPresetFeature(this, ComfortClassPresetFeature.GetSoundClassForPresetFeature(FittingSummaryPresetFeature.Quiet, _soundManagerViewModel), FittingSummaryPresetFeature.Quiet, "Comfort")
					}
				]);
			}

			// Tinnitus is added last, so it appears at the end of the table.
			features.Add(new FittingSummaryPresetFeatureGroup(ParentViewModel.NavigateToTinnitusCommand, UITranslator.GetString(ProFitStringKeys.TinnitusTitle), "Tinnitus")
			{
				new TinnitusPresetFeature(this)
			});

			return features;
		}

		/// <summary>
		/// Maps each feature to the flags it needs. For example, Wind is supported only when
		/// adaptive features are supported and a sound class for Wind is found in the sound
		/// manager. Enum values not listed in the switch fall through to false.
		/// </summary>
		private bool IsFeatureSupported(FittingSummaryPresetFeature feature)
		{
			switch (feature)
			{
				case FittingSummaryPresetFeature.PresetEnvironments:
					return true;
				case FittingSummaryPresetFeature.SpectralIq:
					return IsFrequencyTranslationSupported;
				case FittingSummaryPresetFeature.Tinnitus:
					return IsTinnitusSupported;
				case FittingSummaryPresetFeature.VoiceIq:
				case FittingSummaryPresetFeature.Wind:
				case FittingSummaryPresetFeature.Machine:
					return IsAdaptiveFeaturesSupported && ComfortClassPresetFeature.GetSoundClassForPresetFeature(feature, _soundManagerViewModel) != null;
				case FittingSummaryPresetFeature.Quiet:
				case FittingSummaryPresetFeature.Music:
					return IsAdaptiveFeaturesSupported && ComfortClassPresetFeature.GetSoundClassForPresetFeature(feature, _soundManagerViewModel) != null;
				case FittingSummaryPresetFeature.MonauralNoiseReduction:
				case FittingSummaryPresetFeature.BinauralNoiseReduction:
				case FittingSummaryPresetFeature.TransientNoiseReduction:
					return IsAdaptiveFeaturesSupported && ComfortClassPresetFeature.GetSoundClassForPresetFeature(feature, _soundManagerViewModel) != null;
				case FittingSummaryPresetFeature.DirectionalityType:
					// A null sound manager makes this and the next two cases false.
					return (_soundManagerViewModel?.IsDirectionalitySupported ?? false) && IsDirectionalitySupported;
				case FittingSummaryPresetFeature.SpatialAdaptation:
					return (_soundManagerViewModel?.IsDnnBasedSpatialAwarenessSupported ?? false) && IsDirectionalitySupported;
				case FittingSummaryPresetFeature.FastCompressor:
					return (_soundManagerViewModel?.IsFastCompressorSupported ?? false) && IsAdaptiveFeaturesSupported;
				case FittingSummaryPresetFeature.Cros:
					return IsCrosSupported;
			}

			return false;
		}

		/// <summary>
		/// Both flags are fixed at true, so the directionality and adaptive cases of
		/// IsFeatureSupported depend only on the sound manager checks.
		/// </summary>
		private bool GetSupportsAdaptiveFeatures() => true;
		private bool GetSupportsDirectionality() => true;

		private bool GetSupportsTinnitus()
		{
			// True as soon as one instrument both has its summary shown and supports tinnitus.
			return FeatureSupportedInstruments.Any(fi => SupportsTinnitus(fi));
		}

		private bool GetSupportsFrequencyTranslation()
		{
			return FeatureSupportedInstruments.Any(fi => SupportsFrequencyTranslation(fi));
		}

		private bool SupportsTinnitus(IFittingInstrument fi)
		{
			return ParentViewModel.ShouldShowSummary(fi) && fi.TinnitusManager.IsTinnitusSupported;
		}

		private bool SupportsFrequencyTranslation(IFittingInstrument fi)
		{
			// Frequency translation counts as supported when the virtual hearing aid exposes the
			// feature, that is, when the returned object is not null.
			return ParentViewModel.ShouldShowSummary(fi) && fi.VirtualHearingAid.GetFrequencyTranslationFeature() != null;
		}

		private bool GetSupportsCros()
		{
			// A missing aid, a missing CROS component or a null device type gives null, which
			// fails the pattern, and a device type of 0 also fails. Only a non-null, non-zero type
			// on at least one instrument makes the result true.
			return FeatureSupportedInstruments.Any(fi => fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.CROS.ICrosFeature>()?.CrosDeviceType is not 0 and not null);
		}
	}
}
