/*
 * Builds the pieces of an indicators feature from the "Indicators" entry of a
 * FeatureFactoryContext's feature data. An optional set of indicator events acts as a filter on
 * what a derived factory creates, and a null set lets everything through. The position map helpers
 * form an adjustment key by appending a suffix to an event key; the optional maps come back null
 * when that key is absent from the adjustment data. LevelPositionHelper can replace a level map's
 * best-position search, so that once a style adjustment is assigned, the level is matched on the
 * speech or tone parameter alone.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRINOZO.VirtualFitting.Features.Indicators.Factory
{
	public abstract class IndicatorsFeatureFactoryBase : FeatureFactory
	{
		/// <summary>
		/// Null means no filter, so ThisFactoryWantsToCreateThisIndicator returns true for every
		/// event.
		/// </summary>
		protected readonly HashSet<IndicatorEvent> _indicatorsToInclude;
		protected readonly bool _limitIndicatorModificationToOnlyEnabling;
		protected readonly bool _includeSpeechSupport;
		/// <summary>
		/// When false, GetEnableAutomaticLevelChangeAdjustment returns null even if the adjustment
		/// data holds the key.
		/// </summary>
		private readonly bool _includeAutomaticLevelChangeAdjustment;

		/// <summary>
		/// Every helper below reads this entry of FeatureDataDictionary.
		/// </summary>
		protected const string IndicatorsFeatureDataKey = "Indicators";
		/// <summary>
		/// The suffix constants are appended to an indicator event key to form an adjustment key,
		/// so the key is the event key followed by "IndicatorEnabled".
		/// </summary>
		protected const string EnabledAdjustmentKeySuffix = "IndicatorEnabled";
		protected const string LevelAdjustmentKeySuffix = "IndicatorLevel";
		protected const string FrequencyAdjustmentKeySuffix = "IndicatorFrequency";
		protected const string StyleAdjustmentKeySuffix = "IndicatorStyle";
		protected const string PreCueEnabledAdjustmentKeySuffix = "IndicatorPreCueEnabled";
		protected const string PhraseAdjustmentKeySuffix = "IndicatorPhrase";
		private const string IndicatorAlgorithmCapability = "IndicatorAlgorithm";
		private const string IndicatorAlgorithmPreNapa = "PreNapa";
		protected const string SpeechLanguageAdjustmentKey = "SpeechLanguage";
		public const string PrivateVCIndicatorPrefix = "PrivateVC";
		protected const string PrivateTransmitterPrefix = "PrivateTransmitter";
		private const string AutomaticLevelChangeEnabledAdjustmentKey = "AutomaticLevelChangeEnabled";

		/// <summary>
		/// No filter is set, and speech support and the automatic level change adjustment are both
		/// included.
		/// </summary>
		public IndicatorsFeatureFactoryBase()
		{
			_indicatorsToInclude = null;
			_limitIndicatorModificationToOnlyEnabling = false;
			_includeSpeechSupport = true;
			_includeAutomaticLevelChangeAdjustment = true;
		}

		public IndicatorsFeatureFactoryBase(HashSet<IndicatorEvent> indicatorsToInclude, bool limitIndicatorModificationToOnlyEnabling = false, bool includeSpeechSupport = true, bool includeAutomaticLevelChangeAdjustment = true)
		{
			_indicatorsToInclude = indicatorsToInclude;
			_limitIndicatorModificationToOnlyEnabling = limitIndicatorModificationToOnlyEnabling;
			_includeSpeechSupport = includeSpeechSupport;
			_includeAutomaticLevelChangeAdjustment = includeAutomaticLevelChangeAdjustment;
		}

		/// <summary>
		/// Matches one digit between "Preset" and "MemoryChange", for example "Preset2MemoryChange"
		/// with group 1 equal to "2". The pattern is not anchored, so it also matches when this
		/// text appears inside a longer string.
		/// </summary>
		private static Regex PerPresetMemoryChangeEventRegex { get; } = new Regex("Preset(\\d)MemoryChange");

		public override Type ComponentType => typeof(IIndicatorsFeature);

		/// <summary>
		/// Returns a zero-based preset index: "Preset3MemoryChange" gives 3 - 1 = 2, and
		/// "Preset0MemoryChange" gives -1. Returns null when there is no match, and Regex.Match
		/// throws on a null string.
		/// </summary>
		public static int? GetMemoryChangePresetIndex(string adjustment)
		{
			Match match = PerPresetMemoryChangeEventRegex.Match(adjustment);

			if (match.Success)
			{
				return int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) - 1;
			}

			return null;
		}

		/// <summary>
		/// Returns true only when the capabilities dictionary exists and its IndicatorAlgorithm
		/// value equals "PreNapa" exactly, using ordinal string equality.
		/// </summary>
		protected static bool IsPreNapa(FeatureFactoryContext context)
		{
			var featureData = context.FeatureDataDictionary[IndicatorsFeatureDataKey];

			return featureData.Capabilities != null &&
				featureData.Capabilities.TryGetValue(IndicatorAlgorithmCapability, out var value) &&
				value == IndicatorAlgorithmPreNapa;
		}

		/// <summary>
		/// An event must first pass the filter. CROS stream and balance indicators then also
		/// require that the configured CROS device type belongs to a CROS system.
		/// </summary>
		protected bool IsIndicatorEventActive(string indicatorEventKey, IHearingAidConfiguration hearingAidConfiguration)
		{
			var indicatorEvent = new IndicatorEvent(indicatorEventKey);

			if (!ThisFactoryWantsToCreateThisIndicator(indicatorEvent))
			{
				return false;
			}

			if (indicatorEvent.IsCrosStreamIndicator || indicatorEvent.IsBalanceIndicator)
			{
				if (!hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Creates one preset for each product preset, but only when the factory wants memory
		/// change indicators; otherwise the returned collection is empty. A preset that has no
		/// entry in presetMemoryChangeIndicators gets an empty indicator dictionary.
		/// </summary>
		protected IFeaturePresetCollection<IIndicatorsFeaturePreset> CreateFeaturePresets(FeatureFactoryContext context, Dictionary<int, IIndicator> presetMemoryChangeIndicators = null)
		{
			List<IIndicatorsFeaturePreset> featurePresets = new List<IIndicatorsFeaturePreset>();
			bool isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

			if (ThisFactoryWantsToCreatePresets())
			{
				foreach (int preset in context.PresetConfiguration.ProductPresets)
				{
					var indicatorPerType = new Dictionary<IndicatorEvent, IIndicator>();

					// Comparing with true handles a null dictionary, because the null-conditional
					// call then yields null rather than true.
					if (presetMemoryChangeIndicators?.TryGetValue(preset, out var presetMemoryChangeIndicator) == true)
					{
						indicatorPerType[IndicatorEvent.MemoryChange] = presetMemoryChangeIndicator;
					}

					featurePresets.Add(new IndicatorsFeaturePreset(preset, indicatorPerType, isPiccolo, context.HearingAidConfiguration));
				}
			}

			return new FeaturePresetCollection<IIndicatorsFeaturePreset>(featurePresets);
		}

		protected bool ThisFactoryWantsToCreatePresets()
		{
			return ThisFactoryWantsToCreateThisIndicator(IndicatorEvent.MemoryChange);
		}

		/// <summary>
		/// An event passes when there is no filter, when the filter holds it directly, or when the
		/// filter holds the generic MemoryChange event and the event's string form matches the
		/// per-preset pattern, for example "Preset1MemoryChange".
		/// </summary>
		protected bool ThisFactoryWantsToCreateThisIndicator(IndicatorEvent indicatorEvent)
		{
			if (_indicatorsToInclude == null)
			{
				return true;
			}

			if (_indicatorsToInclude.Contains(indicatorEvent))
			{
				return true;
			}

			if (_indicatorsToInclude.Contains(IndicatorEvent.MemoryChange) && PerPresetMemoryChangeEventRegex.Match(indicatorEvent.ToString()).Success)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A null filter counts as wanting VC indicators; otherwise the filter set itself decides.
		/// </summary>
		protected bool ThisFactoryWantsToCreateAnyVcIndicator()
		{
			var indicatorsToInclude = _indicatorsToInclude;

			// if there was no filter, then assume they will use VC indicators
			if (indicatorsToInclude == null)
			{
				return true;
			}

			return indicatorsToInclude.ContainsAnyVolumeControlIndicators();
		}

		/// <summary>
		/// Optional: returns null when the data has no pre-cue key for this event.
		/// </summary>
		protected static IPositionMap<bool> GetPreCueEnabledPositionMap(FeatureFactoryContext context, string indicatorEvent)
		{
			var positionMapFactory = context.PositionMapFactory;
			string adjustmentKey = indicatorEvent + PreCueEnabledAdjustmentKeySuffix;
			IPositionMap<bool> positionMap = null;

			if (context.FeatureDataDictionary[IndicatorsFeatureDataKey].AdjustmentDataDictionary.ContainsKey(adjustmentKey))
			{
				positionMap = positionMapFactory.CreateNonStringBasedPositionMap<bool>(context.FeatureDataDictionary[IndicatorsFeatureDataKey], adjustmentKey, context.PresetConfiguration);
			}

			return positionMap;
		}

		/// <summary>
		/// Optional like the pre-cue map, but built with the string-based factory method.
		/// </summary>
		protected static IPositionMap<IndicatorStyle> GetStylePositionMap(FeatureFactoryContext context, string indicatorEvent)
		{
			var positionMapFactory = context.PositionMapFactory;
			string adjustmentKey = indicatorEvent + StyleAdjustmentKeySuffix;
			IPositionMap<IndicatorStyle> positionMap = null;

			if (context.FeatureDataDictionary[IndicatorsFeatureDataKey].AdjustmentDataDictionary.ContainsKey(adjustmentKey))
			{
				positionMap = positionMapFactory.CreateStringBasedPositionMap<IndicatorStyle>(context.FeatureDataDictionary[IndicatorsFeatureDataKey], adjustmentKey, context.PresetConfiguration);
			}

			return positionMap;
		}

		/// <summary>
		/// The level map is created without checking for the key. levelPositionHelper stays null
		/// unless the override is installed, and a caller that receives a helper must set its
		/// StyleAdjustment before positions are resolved.
		/// </summary>
		protected static IPositionMap<int> GetLevelPositionMap(FeatureFactoryContext context, string indicatorEvent, IPositionMap<IndicatorStyle> stylePositionMap, out LevelPositionHelper levelPositionHelper)
		{
			levelPositionHelper = null;

			var positionMapFactory = context.PositionMapFactory;
			string adjustmentKey = indicatorEvent + LevelAdjustmentKeySuffix;
			IPositionMap<int> levelPositionMap = positionMapFactory.CreateNonStringBasedPositionMap<int>(context.FeatureDataDictionary[IndicatorsFeatureDataKey], adjustmentKey, context.PresetConfiguration);

			// if every style has a different level value associated with it, then hardcode override the positioning function to look at the correct index
			// (default is to find the one that best matches all dependent params)
			if (stylePositionMap != null &&
				stylePositionMap.Count > 1 &&
				levelPositionMap.ParameterIdentifiers.Count > 1)
			{
				levelPositionHelper = new LevelPositionHelper(levelPositionMap);
				levelPositionMap = positionMapFactory.OverrideFindBestPositionBehavior(levelPositionMap, levelPositionHelper.LevelFindBestPositionOverride);
			}

			return levelPositionMap;
		}

		/// <summary>
		/// Virtual, so derived factories can change how the frequency map is obtained; returns null
		/// when the key is absent.
		/// </summary>
		protected virtual IPositionMap<int> GetFreqPositionMap(FeatureFactoryContext context, string indicatorEvent)
		{
			var positionMapFactory = context.PositionMapFactory;
			string adjustmentKey = indicatorEvent + FrequencyAdjustmentKeySuffix;
			IPositionMap<int> positionMap = null;

			if (context.FeatureDataDictionary[IndicatorsFeatureDataKey].AdjustmentDataDictionary.ContainsKey(adjustmentKey))
			{
				positionMap = positionMapFactory.CreateNonStringBasedPositionMap<int>(context.FeatureDataDictionary[IndicatorsFeatureDataKey], adjustmentKey, context.PresetConfiguration);
			}

			return positionMap;
		}

		/// <summary>
		/// Unlike the optional helpers, this one creates the map without checking that the key
		/// exists.
		/// </summary>
		protected static IPositionMap<bool> GetEnabledPositionMap(FeatureFactoryContext context, string indicatorEvent)
		{
			var positionMapFactory = context.PositionMapFactory;
			string adjustmentKey = indicatorEvent + EnabledAdjustmentKeySuffix;
			return positionMapFactory.CreateNonStringBasedPositionMap<bool>(context.FeatureDataDictionary[IndicatorsFeatureDataKey], adjustmentKey, context.PresetConfiguration);
		}

		/// <summary>
		/// Returns null when the flag is off or when the data has no AutomaticLevelChangeEnabled
		/// map. The adjustment is created with no logger.
		/// </summary>
		protected IAdjustment<bool> GetEnableAutomaticLevelChangeAdjustment(FeatureFactoryContext context)
		{
			var featureData = context.FeatureDataDictionary[IndicatorsFeatureDataKey];
			var positionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, AutomaticLevelChangeEnabledAdjustmentKey, context.PresetConfiguration);

			if (_includeAutomaticLevelChangeAdjustment && positionMap != null)
			{
				return context.AdjustmentFactory.CreateAdjustment(positionMap, nameof(IIndicatorsFeature), AutomaticLevelChangeEnabledAdjustmentKey, logger: null);
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Picks a level position by comparing only the parameter that belongs to the current indicator
	/// style.
	/// </summary>
	public class LevelPositionHelper
	{
		/// <summary>
		/// Both indices are resolved once, in the constructor, from parameter names that contain
		/// "Speech" or "Tone".
		/// </summary>
		private int _speechParamIndex;
		private int _toneParamIndex;

		public LevelPositionHelper(IPositionMap<int> levelPositionMap)
		{
			levelPositionMap.ThrowIfNull(nameof(levelPositionMap));
			_speechParamIndex = levelPositionMap.GetParameterIndexBasedOnPartialParameterName("Speech");
			_toneParamIndex = levelPositionMap.GetParameterIndexBasedOnPartialParameterName("Tone");
		}

		public IAdjustment<IndicatorStyle> StyleAdjustment { get; set; }

		/// <summary>
		/// Returns the ordered position whose value of the chosen parameter is nearest to the
		/// requested value, measured by absolute difference. The comparison is strict, so a tie
		/// keeps the earlier position: for a requested 5 with values 3 and 7, both distances are 2
		/// and the first position wins. An empty OrderedPositions makes the index-0 read throw.
		/// </summary>
		public int LevelFindBestPositionOverride(IPositionMap<int> positionMap, IEnumerable<object> paramValues)
		{
			if (this.StyleAdjustment == null)
			{
				throw new InvalidOperationException($"{nameof(LevelPositionHelper)}.{nameof(this.LevelFindBestPositionOverride)} cannot be used because {nameof(this.StyleAdjustment)} hasn't been set yet.");
			}

			// Any style other than Speech uses the tone parameter.
			int specialParamIndex = this.StyleAdjustment.Position == IndicatorStyle.Speech ? _speechParamIndex : _toneParamIndex;
			int closestPosition = positionMap.OrderedPositions[0];
			double closestDistance = double.MaxValue;
			double specialParamValue = Convert.ToDouble(paramValues.ElementAt(specialParamIndex), CultureInfo.InvariantCulture);

			foreach (var position in positionMap.OrderedPositions)
			{
				double distance = Math.Abs(Convert.ToDouble(positionMap[position].ParameterValues[specialParamIndex], CultureInfo.InvariantCulture) - specialParamValue);

				if (distance < closestDistance)
				{
					closestPosition = position;
					closestDistance = distance;
				}
			}

			return closestPosition;
		}
	}
}
