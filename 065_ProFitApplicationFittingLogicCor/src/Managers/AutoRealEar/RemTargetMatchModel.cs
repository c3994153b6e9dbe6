/*
 * Serializable, versioned model of real-ear data: targets, air-conduction threshold, uncomfortable
 * level, and measurement and speech-region lists split into automatic initial, automatic
 * validation and manual-adjust validation. The derived properties are marked JsonIgnore, so they
 * are computed on read and never stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.VirtualFitting.ComponentFramework.Data;

using Newtonsoft.Json;

using ProFit.Framework.Components.Json;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public class RemTargetMatchModel : VersionedJsonSerializable<RemTargetMatchModel>
{
    public override int Version => 1;
    
    /// <summary>
    /// The very low Order writes Hash ahead of every property with a larger Order value.
    /// </summary>
    [JsonProperty(Order = int.MinValue + 1)]
    public string Hash { get; set; }

    public IReadOnlyList<LevelCurveSetModel<int, double>> Targets { get; set; }
        
    public CurveSetModel<int,double> AirConductionThreshold { get; set; }
        
    public UncomfortableLevelModel UncomfortableLevel { get; set; }
        
    public IReadOnlyList<LevelCurveSetModel<int, double>> AutomaticInitialMeasurements { get; set; }
        
    public IReadOnlyList<LevelCurveSetModel<int, double>> AutomaticValidationMeasurements { get; set; }

    public IReadOnlyList<LevelCurveSetModel<int, double>> ManualAdjustValidationMeasurements { get; set; }
        
    public IReadOnlyList<LevelCurveSetModel<int, double>> AutomaticValidationSpeechRegions { get; set; }

    public IReadOnlyList<LevelCurveSetModel<int, double>> ManualAdjustValidationSpeechRegions { get; set; }

    /// <summary>
    /// Only the six level lists are scanned. The timestamps of AirConductionThreshold and
    /// UncomfortableLevel do not count.
    /// </summary>
    [JsonIgnore]
    public DateTime MostRecentTimestampUtc
    {
        get
        {
            // A null list counts as empty. Gives MinValue when no entry has a timestamp.
            return new IEnumerable<DateTime?>[]
            {
                Targets?.Select(x => x.Timestamp),
                AutomaticInitialMeasurements?.Select(x => x.Timestamp),
                AutomaticValidationMeasurements?.Select(x => x.Timestamp),
                ManualAdjustValidationMeasurements?.Select(x => x.Timestamp),
                AutomaticValidationSpeechRegions?.Select(x => x.Timestamp),
                ManualAdjustValidationSpeechRegions?.Select(x => x.Timestamp),
            }.SelectMany(s => s ?? Enumerable.Empty<DateTime?>()).Max() ?? DateTime.MinValue;
        }
    }

    /// <summary>
    /// Each HasAny property is false for both a null list and an empty list.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyTargets => Targets is { Count: > 0 };
    
    [JsonIgnore]
    public bool HasAnyAutomaticInitialMeasurements => AutomaticInitialMeasurements is { Count: > 0 };
    
    [JsonIgnore]
    public bool HasAnyAutomaticValidationMeasurements => AutomaticValidationMeasurements is { Count: > 0 };
    
    [JsonIgnore]
    public bool HasAnyManualAdjustValidationMeasurements => ManualAdjustValidationMeasurements is { Count: > 0 };
    
    [JsonIgnore]
    public bool HasAnyAutomaticValidationSpeechRegions => AutomaticValidationSpeechRegions is { Count: > 0 };
    
    [JsonIgnore] 
    public bool HasAnyManualAdjustValidationSpeechRegions => ManualAdjustValidationSpeechRegions is { Count: > 0 };
    
    /// <summary>
    /// The Soft, Loud and MPO checks look only at the three measurement lists. Targets and the
    /// speech regions are not included.
    /// </summary>
    [JsonIgnore]
    public bool HasAnySoftMeasurements => 
        AutomaticInitialMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.Soft) == true ||
        AutomaticValidationMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.Soft) == true ||
        ManualAdjustValidationMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.Soft) == true;
    
    [JsonIgnore]
    public bool HasAnyLoudMeasurements => 
        AutomaticInitialMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.Loud) == true ||
        AutomaticValidationMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.Loud) == true ||
        ManualAdjustValidationMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.Loud) == true;
    
    [JsonIgnore]
    public bool HasAnyMPOMeasurements => 
        AutomaticInitialMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.MPO) == true ||
        AutomaticValidationMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.MPO) == true ||
        ManualAdjustValidationMeasurements?.Any(x => x.InputLevelCategory == InputLevelCategory.MPO) == true;
    
    [JsonIgnore]
    public int MPOLevel
    {
        get
        {
            // prefer manually adjusted validation measurement
            var mpoMeasurement = ManualAdjustValidationMeasurements
                ?.FirstOrDefault(x => x.InputLevelCategory == InputLevelCategory.MPO);

            if (mpoMeasurement == null)
            {
                // fallback to automatic validation
                mpoMeasurement = AutomaticValidationMeasurements
                    ?.FirstOrDefault(x => x.InputLevelCategory == InputLevelCategory.MPO);
            }

            // The first MPO entry in list order is used, not the newest one. The result is -1 when
            // neither validation list has an MPO entry. Automatic initial measurements are never
            // considered.
            return mpoMeasurement?.Level ?? -1;
        }
    }

    /// <summary>
    /// Each MostRecent property builds a new dictionary on every read.
    /// </summary>
    [JsonIgnore]
    public IDictionary<InputLevelCategory, LevelCurveSetModel<int,double>> MostRecentAutomaticInitialMeasurements 
        => GetMostRecentMeasurementsByInputLevel(AutomaticInitialMeasurements);
    
    [JsonIgnore]
    public IDictionary<InputLevelCategory, LevelCurveSetModel<int,double>> MostRecentAutomaticValidationMeasurements 
        => GetMostRecentMeasurementsByInputLevel(AutomaticValidationMeasurements);
    
    [JsonIgnore]
    public IDictionary<InputLevelCategory, LevelCurveSetModel<int,double>> MostRecentManualAdjustValidationMeasurements 
        => GetMostRecentMeasurementsByInputLevel(ManualAdjustValidationMeasurements);
    
    [JsonIgnore]
    public IDictionary<InputLevelCategory, LevelCurveSetModel<int,double>> MostRecentAutomaticValidationSpeechRegions 
        => GetMostRecentMeasurementsByInputLevel(AutomaticValidationSpeechRegions);
    
    [JsonIgnore]
    public IDictionary<InputLevelCategory, LevelCurveSetModel<int,double>> MostRecentManualAdjustValidationSpeechRegions 
        => GetMostRecentMeasurementsByInputLevel(ManualAdjustValidationSpeechRegions);

    /// <summary>
    /// Keeps only entries with the latest timestamp, one per category (the first in list order).
    /// A null list counts as empty, and with an empty list the maximum is null, so the result is
    /// empty. Entries without a timestamp are picked only when no entry has one.
    /// </summary>
    private Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>> GetMostRecentMeasurementsByInputLevel(IReadOnlyList<LevelCurveSetModel<int, double>> measurements)
    {
        measurements ??= Array.Empty<LevelCurveSetModel<int, double>>();
        // Max over nullable timestamps ignores nulls. The result is null only when every timestamp
        // is null or the list is empty.
        var mostRecentTimestamp = measurements.Max(x => x.Timestamp);
        // Categories that have no entry at the newest timestamp are dropped. For example, Soft at
        // 10:00 and Loud at 11:00 give only Loud. Soft and Loud both at 11:00 give both.
        return measurements
            .Where(x => x.Timestamp == mostRecentTimestamp)
            .GroupBy(x => x.InputLevelCategory)
            .Select(g => g.FirstOrDefault())
            .ToDictionary(x => x.InputLevelCategory, x => x);
    }
}
