/*
 * Keeps the data-logging statistics for one preset and turns them into the values a caller reads:
 * usage per firmware input level, usage per environment type and gain reduction per channel for
 * several noise environments. A subclass loads real data through LoadPresetData. Simulated logs
 * are built here from zero gain arrays and from tick counts that
 * PopulateSimulatedFirmwareInputLevelTicksData supplies and CalculateFirmwareInputLevelPercentages
 * turns into fractions. InitializePresetData or Deserialize chooses between these two paths from
 * the simulated flag. The public getters return zeros unless the parent log reports enough data.
 * Only the simulated flag and the parameter values are serialized, and everything else is rebuilt
 * on load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
  public abstract class DataLogServicePresetBase : IDataLogServicePreset, IHasPresetIndex, ISerializable
  {
    #region Fields

    /// <summary>
    /// Not assigned in the constructor; GetSerializer reads it, so it must be provided before
    /// Serialize or Deserialize runs.
    /// </summary>
    [NeedsDependency] private readonly IApplicationCache _applicationCache;
    private readonly bool                                _isHidden;

    /// <summary>
    /// When non-null, these types go to the serialization strategy in place of the single entity
    /// type when a serializer is first built.
    /// </summary>
    private readonly IEnumerable<Type> _serializableTypesOverride;
    protected readonly bool                   _isPiccolo;
    protected readonly IDataLogPresetParameterIdProvider      _presetParameterIdProvider;

    [NeedsDependency]
#pragma warning disable SA1401 // Fields must be private
    protected readonly IEnvironmentsFeature _environmentsFeature;
#pragma warning restore SA1401 // Fields must be private
    /// <summary>
    /// Factory for the gain reduction calculator; both call sites pass, in order, the current
    /// parameter values, the QuietGain id, the simulated flag, the channel count and the preset
    /// index.
    /// </summary>
    protected readonly Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> _getGainReductionCalculator;
    protected readonly int                                                                        _numberOfChannels;
    protected readonly IBasicDataLogService                                                       _parentDataLog;
    /// <summary>
    /// Stays at its default when noise-in-speech parameters are supported but the provider has no
    /// NoiseInSpeechNoiseGain; GetGainParameterFromEnvironmentType returns it for NoiseManagement.
    /// </summary>
    protected readonly ParameterIdentifier                                                        _speechOtherNoiseGainParam;
    protected readonly IReadOnlyList<DataLoggingEnvironmentType>                                  _supportedEnvironmentTypes;

    /// <summary>
    /// Holds the fraction of logged ticks per input level, written by
    /// CalculateFirmwareInputLevelPercentages; every level starts at zero, so the dictionary is
    /// complete before any data is loaded.
    /// </summary>
    protected readonly IDictionary<FirmwareInputLevel, double> _firmwareInputLevelPercentageArray =
      new Dictionary<FirmwareInputLevel, double>
      {
        { FirmwareInputLevel.Below40, default(double) },
        { FirmwareInputLevel.Between40and45, default(double) },
        { FirmwareInputLevel.Between45and50, default(double) },
        { FirmwareInputLevel.Between50and55, default(double) },
        { FirmwareInputLevel.Between55and60, default(double) },
        { FirmwareInputLevel.Between60and65, default(double) },
        { FirmwareInputLevel.Between65and70, default(double) },
        { FirmwareInputLevel.Between70and75, default(double) },
        { FirmwareInputLevel.Between75and80, default(double) },
        { FirmwareInputLevel.Between80and85, default(double) },
        { FirmwareInputLevel.Between85and90, default(double) },
        { FirmwareInputLevel.Above90, default(double) }
      };

    /// <summary>
    /// Raw tick counts per input level. CalculateFirmwareInputLevelPercentages indexes this by
    /// every FirmwareInputLevel value, so its keys must cover the whole enum.
    /// </summary>
    protected readonly IDictionary<FirmwareInputLevel, double> _firmwareInputLevelTicks =
        new Dictionary<FirmwareInputLevel, double>
        {
        { FirmwareInputLevel.Below40, default(double) },
        { FirmwareInputLevel.Between40and45, default(double) },
        { FirmwareInputLevel.Between45and50, default(double) },
        { FirmwareInputLevel.Between50and55, default(double) },
        { FirmwareInputLevel.Between55and60, default(double) },
        { FirmwareInputLevel.Between60and65, default(double) },
        { FirmwareInputLevel.Between65and70, default(double) },
        { FirmwareInputLevel.Between70and75, default(double) },
        { FirmwareInputLevel.Between75and80, default(double) },
        { FirmwareInputLevel.Between80and85, default(double) },
        { FirmwareInputLevel.Between85and90, default(double) },
        { FirmwareInputLevel.Above90, default(double) }
        };

    /// <summary>
    /// Seeded with nine environment types at zero; UsagePercentagePerEnvironmentType hands out this
    /// instance itself, not a copy, when data is sufficient.
    /// </summary>
    protected readonly IDictionary<DataLoggingEnvironmentType, double> _usagePercentagePerEnvironmentType =
      new Dictionary<DataLoggingEnvironmentType, double>
      {
        { DataLoggingEnvironmentType.NoiseOnly, default(double) },
        { DataLoggingEnvironmentType.MachineNoise, default(double) },
        { DataLoggingEnvironmentType.NoiseManagement, default(double) },
        { DataLoggingEnvironmentType.Quiet, default(double) },
        { DataLoggingEnvironmentType.Normal, default(double) },
        { DataLoggingEnvironmentType.SpeechOnly, default(double) },
        { DataLoggingEnvironmentType.WindNoise, default(double) },
        { DataLoggingEnvironmentType.Music, default(double) },
        { DataLoggingEnvironmentType.BinauralNoiseReduction, default(double) }
      };

    protected IGainReductionCalculator _gainReductionCalculator;
    protected bool                     _isDataSimulated;

    /// <summary>
    /// Each gain reduction list holds one value per channel; LoadSampleData sets them to zero
    /// arrays of _numberOfChannels entries, and the matching public property filters them through
    /// GetPercentagesBasedOnDataAmountLogged.
    /// </summary>
    protected IReadOnlyList<double> _machineNoiseGainReduction;

    protected IReadOnlyList<double> _noiseManagementGainReduction;

    protected IReadOnlyList<double> _noiseOnlyGainReduction;
    /// <summary>
    /// Starts empty and is replaced by deserialized values; it is what Serialize writes and what
    /// the calculator factory receives.
    /// </summary>
    protected DigitalInstrumentValues _parameterValues = new DigitalInstrumentValues();

    protected IReadOnlyList<double> _quietGainReduction;

    /// <summary>
    /// Simulated tick counts keyed by preset index, with one count per input level; only indexes 0
    /// to 3 have an entry.
    /// </summary>
    protected readonly IDictionary<int, Dictionary<FirmwareInputLevel, double>> _simulatedFirmwareInputLevelsPerPreset =
      new Dictionary<int, Dictionary<FirmwareInputLevel, double>>
      {
        {
          0,
          new Dictionary<FirmwareInputLevel, double>
          {
            { FirmwareInputLevel.Below40, 185 },
            { FirmwareInputLevel.Between40and45, 1041 },
            { FirmwareInputLevel.Between45and50, 2101 },
            { FirmwareInputLevel.Between50and55, 2563 },
            { FirmwareInputLevel.Between55and60, 2018 },
            { FirmwareInputLevel.Between60and65, 2005 },
            { FirmwareInputLevel.Between65and70, 2024 },
            { FirmwareInputLevel.Between70and75, 1512 },
            { FirmwareInputLevel.Between75and80, 762 },
            { FirmwareInputLevel.Between80and85, 112 },
            { FirmwareInputLevel.Between85and90, 25 },
            { FirmwareInputLevel.Above90, 5 }
          }
        },
        {
          1,
          new Dictionary<FirmwareInputLevel, double>
          {
            { FirmwareInputLevel.Below40, 165 },
            { FirmwareInputLevel.Between40and45, 621 },
            { FirmwareInputLevel.Between45and50, 1335 },
            { FirmwareInputLevel.Between50and55, 1066 },
            { FirmwareInputLevel.Between55and60, 782 },
            { FirmwareInputLevel.Between60and65, 591 },
            { FirmwareInputLevel.Between65and70, 471 },
            { FirmwareInputLevel.Between70and75, 531 },
            { FirmwareInputLevel.Between75and80, 285 },
            { FirmwareInputLevel.Between80and85, 96 },
            { FirmwareInputLevel.Between85and90, 40 },
            { FirmwareInputLevel.Above90, 8 }
          }
        },
        {
          2,
          new Dictionary<FirmwareInputLevel, double>
          {
            { FirmwareInputLevel.Below40, 264 },
            { FirmwareInputLevel.Between40and45, 723 },
            { FirmwareInputLevel.Between45and50, 1228 },
            { FirmwareInputLevel.Between50and55, 2115 },
            { FirmwareInputLevel.Between55and60, 1345 },
            { FirmwareInputLevel.Between60and65, 1018 },
            { FirmwareInputLevel.Between65and70, 706 },
            { FirmwareInputLevel.Between70and75, 441 },
            { FirmwareInputLevel.Between75and80, 273 },
            { FirmwareInputLevel.Between80and85, 85 },
            { FirmwareInputLevel.Between85and90, 129 },
            { FirmwareInputLevel.Above90, 85 }
          }
        },
        {
          3,
          new Dictionary<FirmwareInputLevel, double>
          {
            { FirmwareInputLevel.Below40, 58 },
            { FirmwareInputLevel.Between40and45, 354 },
            { FirmwareInputLevel.Between45and50, 427 },
            { FirmwareInputLevel.Between50and55, 978 },
            { FirmwareInputLevel.Between55and60, 661 },
            { FirmwareInputLevel.Between60and65, 525 },
            { FirmwareInputLevel.Between65and70, 522 },
            { FirmwareInputLevel.Between70and75, 199 },
            { FirmwareInputLevel.Between75and80, 11 },
            { FirmwareInputLevel.Between80and85, 0 },
            { FirmwareInputLevel.Between85and90, 0 },
            { FirmwareInputLevel.Above90, 0 }
          }
        }
      };

    protected IReadOnlyList<double> _windNoiseGainReduction;

    #endregion

    #region Properties

    /// <summary>
    /// Fraction of logged time spent in this preset; UsagePercentagePerFirmwareInputLevel scales it
    /// by 100 to decide whether any data is set.
    /// </summary>
    protected abstract double FractionalTimeInThisPreset { get; }

    protected abstract bool IsFrequencyTranslationActive { get; }

    /// <summary>
    /// A zero value makes UsagePercentagePerEnvironmentType report zeros whatever the stored values
    /// are.
    /// </summary>
    protected abstract double RatioOfTimeInThisPreset { get; }

    public double DirectionalPercentage { get; protected set; }

    public abstract double AverageInputLevel { get; }

    public abstract int AverageVolumeControlPosition { get; }

    public IReadOnlyList<double> MachineNoiseGainReductionPerChannel => GetPercentagesBasedOnDataAmountLogged(_machineNoiseGainReduction, DataLoggingEnvironmentType.MachineNoise);

    public IReadOnlyList<double> NoiseManagementGainReductionPerChannel => GetPercentagesBasedOnDataAmountLogged(_noiseManagementGainReduction, DataLoggingEnvironmentType.NoiseManagement);

    public IReadOnlyList<double> NoiseOnlyGainReductionPerChannel => GetPercentagesBasedOnDataAmountLogged(_noiseOnlyGainReduction, DataLoggingEnvironmentType.NoiseOnly);

    public abstract bool IsVolumeControlPositionValid { get; }

    public double OmniDirectionalPercentage { get; protected set; }

    public int PresetIndex { get; }

    public IReadOnlyList<double> QuietGainReductionPerChannel => GetPercentagesBasedOnDataAmountLogged(_quietGainReduction, DataLoggingEnvironmentType.Quiet);

    public IDictionary<DataLoggingEnvironmentType, double> UsagePercentagePerEnvironmentType
    {
      get
      {
        // Both conditions must hold; otherwise a fresh dictionary with zero for each supported
        // type is built, so the fallback can have fewer keys than the nine stored ones.
        if (_parentDataLog.HasSufficientData && RatioOfTimeInThisPreset != 0)
        {
          return _usagePercentagePerEnvironmentType;
        }

        IDictionary<DataLoggingEnvironmentType, double> usagePercentages = new Dictionary<DataLoggingEnvironmentType, double>();
        foreach (DataLoggingEnvironmentType environmentType in _supportedEnvironmentTypes)
        {
          usagePercentages[environmentType] = 0;
        }

        return usagePercentages;
      }
    }

    public IDictionary<FirmwareInputLevel, double> UsagePercentagePerFirmwareInputLevel
    {
      get
      {
        // Converting to whole percent and flooring treats a preset with under 1% of the time as
        // unset, e.g. 0.004 gives Math.Floor(0.4) = 0.
        double firmwareInputLevelPercentageSum = Math.Floor(FractionalTimeInThisPreset * 100d);

        // Needs _environmentsFeature to be injected and PresetIndex to be a valid index into its
        // FeaturePresets.
        EnvironmentName environment = _environmentsFeature.FeaturePresets[PresetIndex].Environment.Position;
        bool isTelecoilLoopActive =
          environment.EnvironmentType == EnvironmentType.Telecoil || environment == EnvironmentName.TelecoilLoop;
        // Telecoil presets count as set with any positive time, so a fraction of 0.004 still
        // counts as set there even though the floored sum is 0.
        bool isDataLoggingValuesSet =
          firmwareInputLevelPercentageSum > default(double) || isTelecoilLoopActive && FractionalTimeInThisPreset > default(double);

        if (_parentDataLog.HasSufficientData & isDataLoggingValuesSet)
        {
          return _firmwareInputLevelPercentageArray;
        }

        // The fallback gives zero to every FirmwareInputLevel value, not only the twelve seeded
        // keys.
        IDictionary<FirmwareInputLevel, double> usagePercentages = new Dictionary<FirmwareInputLevel, double>();
        foreach (FirmwareInputLevel fillValue in Enum.GetValues(typeof(FirmwareInputLevel)))
        {
          usagePercentages[fillValue] = 0;
        }

        return usagePercentages;
      }
    }

    public IReadOnlyList<double> WindNoiseGainReductionPerChannel => GetPercentagesBasedOnDataAmountLogged(_windNoiseGainReduction, DataLoggingEnvironmentType.WindNoise);

    #endregion

    public DataLogServicePresetBase(
      int                                                                 presetIndex,
      IBasicDataLogService                                                parentDataLog,
      IEnumerable<DataLoggingEnvironmentType>                             supportedEnvironmentTypes,
      int                                                                 numberOfChannels,
      bool                                                                isHidden,
      Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator>          getGainReductionCalculator,
      bool supportsWindNoiseParallelTicks,
      bool                       supportsNoiseInSpeechParameters,
      bool                                                                isPiccolo,
      IDataLogPresetParameterIdProvider presetParameterIdProvider,
      IEnumerable<Type> serializableTypesOverride = null)
    {
      PresetIndex = presetIndex;
      _parentDataLog = parentDataLog.ThrowIfNull(nameof(parentDataLog));
      _isDataSimulated = parentDataLog.IsDataSimulated;
      // Copied into a list, so the getters always enumerate the same snapshot of supported types.
      _supportedEnvironmentTypes = supportedEnvironmentTypes.ThrowIfNull(nameof(supportedEnvironmentTypes)).ToList();
      // Zero is accepted and gives empty per-channel arrays; negative counts throw.
      _numberOfChannels = numberOfChannels.ThrowIfNegative(nameof(numberOfChannels));
      _isHidden = isHidden;
      _isPiccolo = isPiccolo;
      _presetParameterIdProvider = presetParameterIdProvider;
      _serializableTypesOverride = serializableTypesOverride;
      
      // With noise-in-speech support the optional NoiseInSpeechNoiseGain id is used when present;
      // without that support SpeechOtherNoiseGain is used.
      if (supportsNoiseInSpeechParameters)
      {
        if (_presetParameterIdProvider.NoiseInSpeechNoiseGain.HasValue)
        {
          _speechOtherNoiseGainParam = _presetParameterIdProvider.NoiseInSpeechNoiseGain.Value;
        }
      }
      else
      {
        _speechOtherNoiseGainParam = _presetParameterIdProvider.SpeechOtherNoiseGain;
      }

      _getGainReductionCalculator = getGainReductionCalculator.ThrowIfNull(nameof(getGainReductionCalculator));
    }

    #region Public Members

    /// <summary>
    /// Restores the simulated flag and parameter values, then rebuilds the derived data: simulated
    /// data loads sample arrays unless the preset is hidden, and real data first gets a calculator
    /// built from the restored values and then runs LoadPresetData.
    /// </summary>
    public void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
    {
      DataLogServicePresetEntityV1 dataLogServicePresetEntityV1 = GetSerializer(serializationStrategy).Deserialize(source);
      _isDataSimulated = dataLogServicePresetEntityV1.IsDataSimulated;
      _parameterValues = dataLogServicePresetEntityV1.ParameterValues;

      if (_isDataSimulated)
      {
        // A hidden simulated preset returns without loading, so its gain reduction lists and input
        // level fractions keep whatever they held before.
        if (_isHidden) return;

        LoadSampleData();
      }
      else
      {
        // The calculator is built from the freshly restored parameter values before LoadPresetData
        // runs.
        _gainReductionCalculator = _getGainReductionCalculator(_parameterValues, _presetParameterIdProvider.QuietGain, _isDataSimulated, _numberOfChannels, PresetIndex);
        LoadPresetData();
      }
    }

    /// <summary>
    /// Builds the derived data without a stream: real data goes straight to LoadPresetData with the
    /// current calculator, a simulated non-hidden preset gets a new calculator and sample data, and
    /// a hidden simulated preset gets neither.
    /// </summary>
    public void InitializePresetData()
    {
      if (!_isDataSimulated)
      {
        LoadPresetData();
      }

      if (_isDataSimulated && !_isHidden)
      {
        _gainReductionCalculator = _getGainReductionCalculator(_parameterValues, _presetParameterIdProvider.QuietGain, _isDataSimulated, _numberOfChannels, PresetIndex);
        LoadSampleData();
      }
    }

    /// <summary>
    /// Only the simulated flag and the parameter values are written; gain reduction lists, ticks
    /// and fractions are rebuilt by Deserialize.
    /// </summary>
    public void Serialize(Stream target, ISerializationStrategy serializationStrategy)
    {
      DataLogServicePresetEntityV1 dataLogServicePresetEntityV1 = new DataLogServicePresetEntityV1
      {
        IsDataSimulated = _isDataSimulated,
        ParameterValues = _parameterValues
      };
      GetSerializer(serializationStrategy).Serialize(dataLogServicePresetEntityV1, target);
    }

    #endregion

    #region Protected & Private Members

    /// <summary>
    /// Empty by default; a subclass can override it to compute a volume control average.
    /// </summary>
    protected virtual void CalculateAverageVolumeControlPosition()
    {
    }

    /// <summary>
    /// Divides each level's ticks by the total, so the results are fractions summing to 1 rather
    /// than percentages; e.g. 250 ticks out of 1000 gives 0.25. With no ticks logged every level is
    /// set to 0 instead of dividing by zero.
    /// </summary>
    protected void CalculateFirmwareInputLevelPercentages()
    {
      double totalTicksLogged = _firmwareInputLevelTicks.Values.Sum();
      foreach (FirmwareInputLevel fi in Enum.GetValues(typeof(FirmwareInputLevel)))
      {
        if (totalTicksLogged == 0) _firmwareInputLevelPercentageArray[fi] = default(double);
        else _firmwareInputLevelPercentageArray[fi] = _firmwareInputLevelTicks[fi] / totalTicksLogged;
      }
    }

    /// <summary>
    /// By default reports zero for each supported environment type.
    /// </summary>
    protected virtual IDictionary<DataLoggingEnvironmentType, double>
      GetAverageVolumeControlPositionPerEnvironmentType()
    {
      IDictionary<DataLoggingEnvironmentType, double> usagePercentages = new Dictionary<DataLoggingEnvironmentType, double>();
      foreach (DataLoggingEnvironmentType environmentType in _supportedEnvironmentTypes)
      {
        usagePercentages[environmentType] = default(double);
      }

      return usagePercentages;
    }

    /// <summary>
    /// Subclass check made per environment before gain reduction values are exposed.
    /// </summary>
    protected abstract bool HasValidGainReductionSampleCount(DataLoggingEnvironmentType envType);

    protected abstract void LoadPresetData();

    /// <summary>
    /// Simulated data carries no gain reduction, so every per-channel list is set to zeros before
    /// the input level ticks are filled and converted.
    /// </summary>
    protected virtual void LoadSampleData()
    {
      _noiseManagementGainReduction = new double[_numberOfChannels];
      _noiseOnlyGainReduction = new double[_numberOfChannels];
      _machineNoiseGainReduction = new double[_numberOfChannels];
      _windNoiseGainReduction = new double[_numberOfChannels];
      _quietGainReduction = new double[_numberOfChannels];
      LoadSampleFirmwareInputLevelData();
    }

    [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global", Justification = "Method may be used in future")]
    protected static int FindNearestVolumeControlGainPositionForWeightedAverage(IAdjustment<int> volumeControlGainAdjustment, double weightedAveragePosition)
    {
      // int.MinValue is returned when the position map has no positions.
      int closestOption = int.MinValue;
      double shortestDistance = double.MaxValue;
      foreach (int option in volumeControlGainAdjustment.PositionMap.OrderedPositions)
      {
        double currentDistance = Math.Abs(weightedAveragePosition - option);
        // Strict less-than keeps the first position on a tie; for positions 0, 2, 4 and an average
        // of 3, both 2 and 4 are 1 away and 2 is returned.
        if (Math.Abs(weightedAveragePosition - option) < shortestDistance)
        {
          shortestDistance = currentDistance;
          closestOption = option;
        }
      }

      return closestOption;
    }

    [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Method may be used in future")]
    private ParameterIdentifier GetGainParameterFromEnvironmentType(DataLoggingEnvironmentType envType)
    {
      // NoiseOnly maps to NoiseManagementGain and NoiseManagement to the speech-noise parameter
      // chosen in the constructor; Quiet and all other types fall through to QuietGain.
      switch (envType)
      {
        case DataLoggingEnvironmentType.NoiseOnly:
          return _presetParameterIdProvider.NoiseManagementGain;
        case DataLoggingEnvironmentType.MachineNoise:
        {
          return _presetParameterIdProvider.MachineNoiseGain;
        }
        case DataLoggingEnvironmentType.NoiseManagement:
          return _speechOtherNoiseGainParam;
        case DataLoggingEnvironmentType.WindNoise:
          return _presetParameterIdProvider.WindNoiseGain;
        default:
          return _presetParameterIdProvider.QuietGain;
      }
    }

    /// <summary>
    /// Without sufficient data or a valid sample count it returns a new zero array of
    /// _numberOfChannels entries. With frequency translation active, it passes a copy of the list
    /// and the environment's gain parameter to the calculator and returns the adjusted array.
    /// Otherwise it returns the stored list itself.
    /// </summary>
    private IReadOnlyList<double> GetPercentagesBasedOnDataAmountLogged(IReadOnlyList<double> currentPercentages, DataLoggingEnvironmentType envType)
    {
      if (_parentDataLog.HasSufficientData && HasValidGainReductionSampleCount(envType))
      {
        if (IsFrequencyTranslationActive)
        {
          ParameterIdentifier environemntGainParameterId = GetGainParameterFromEnvironmentType(envType);
          // This path needs _gainReductionCalculator to have been assigned by Deserialize or
          // InitializePresetData.
          return _gainReductionCalculator.GetGainAdaptationArrayWithHighFrequencyCompressionRulesApplied(currentPercentages.ToArray(), envType, environemntGainParameterId);
        }

        return currentPercentages;
      }

      return new double[_numberOfChannels];
    }

    private ISerializer<DataLogServicePresetEntityV1> GetSerializer(ISerializationStrategy serializationStrategy)
    {
      // Serializers are cached per runtime type of the strategy, so the factory runs only when
      // that type has no stored serializer; later calls reuse it, along with the type list chosen
      // the first time.
      return _applicationCache.GetCache<Type, ISerializer<DataLogServicePresetEntityV1>>(
        "DataLogServicePresetSerializers",
        1)
      .AddOrGetExisting(
        serializationStrategy.GetType(),
        () => serializationStrategy.GetSerializer<DataLogServicePresetEntityV1>(_serializableTypesOverride ?? new [] {typeof(DataLogServicePresetEntityV1)}));
    }

    /// <summary>
    /// Ticks must be populated before fractions are computed from them.
    /// </summary>
    private void LoadSampleFirmwareInputLevelData()
    {
      PopulateSimulatedFirmwareInputLevelTicksData();
      CalculateFirmwareInputLevelPercentages();
    }

    protected abstract void PopulateSimulatedFirmwareInputLevelTicksData();

    #endregion
  }
}
