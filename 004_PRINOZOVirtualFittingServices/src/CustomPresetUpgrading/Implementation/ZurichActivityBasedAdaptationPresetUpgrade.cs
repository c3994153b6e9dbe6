/*
 * Works out values for per-program IMU motion adaptation parameters from the values of an existing
 * device configuration. The constructor reads the target firmware metadata and the FBC mode
 * adjustment data. From them it finds the per-memory FBC, directionality and telecoil parameters,
 * and it parses the frequency shift vectors of the Subtle adaptation position and of the positions
 * that share its FBC enable and mode values. IsSourceDeviceFirmwareConfigurationVersionSupported
 * accepts only versions in an inclusive range. GetFeatureUpgradeParameterValues starts with every
 * output false and returns early for tiers other than Flagship and HighEnd. For those two tiers it
 * decides the IMU, sync, FBC and directionality values, reading the inputs listed in
 * RequiredParameterValues, which the caller must supply.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.CustomPresetUpgrading.Implementation
{
    /// <summary>
    /// Implements IPerProgramFeatureParameterUpgrade. All lookups and parsing happen once in the
    /// constructor, so GetFeatureUpgradeParameterValues only compares the caller's values against
    /// these cached ones.
    /// </summary>
    public class ZurichActivityBasedAdaptationPresetUpgrade : IPerProgramFeatureParameterUpgrade
    {
        private readonly IFittingConfigurationFeature _sourceDeviceFittingConfigurationFeature;
        /// <summary>
        /// Target contexts other than SaMemoryContextId that contain the directionality group, in
        /// metadata order. The constructor needs at least one, because First() throws on an empty
        /// list.
        /// </summary>
        private readonly IReadOnlyList<ILogicalParameterContext> _memoryContexts;
        private readonly ICategorizedLogger _log;

        private const int SaMemoryContextId = 66;
        private const int DirectionalityPerMemoryGroupId = 22;
        private const int FeedbackCancellerPerMemoryGroupId = 21;
        private const int UiControlsPerMemoryGroupId = 20;
        private const int FbcModeParameterId = 671;
        private const int FbcEnableParameterId = 16;
        private const int FbcOpmFrequencyShiftParameterId = 1531;
        private const int DirectionalityModeParameterId = 83;
        private const int TelecoilEnabledParameterId = 2;

        private const string SubtleAdaptationPositionName = "SubtleAdaptation";
        private const string NewPerProgramDirectionalityImuAdaptationEnableParametername = "DirectionalityImuMotionAdaptationEnable";
        private const string NewPerProgramFbcImuAdaptationEnableParametername = "FbcImuMotionAdaptationEnable";

        /// <summary>
        /// Adjustment positions whose FBC enable and mode strings equal Subtle's, so only their
        /// frequency shift can tell them apart from Subtle.
        /// </summary>
        private readonly List<PositionMapDataValue> _candidatePositionsOtherThanSubtle;
        /// <summary>
        /// Comma-separated frequency shift strings of _candidatePositionsOtherThanSubtle parsed
        /// into doubles, in the same order as that list.
        /// </summary>
        private readonly IReadOnlyCollection<IReadOnlyList<double>> _candidatePositionFrequencyShiftValuesOtherThanSubtle;
        private readonly PositionMapDataValue _subtleAdaptationValues;
        /// <summary>
        /// Per-context FBC enable and mode values a memory must hold before it can be the Subtle
        /// position. Enable is stored as a bool and mode as the raw position string.
        /// </summary>
        private readonly DigitalInstrumentValues _requiredParameterValuesToPossiblyBeSubtleFbcAdaptation;
        private readonly IReadOnlyList<double> _subtleAdaptationOpmFrequencyShiftValues;
        private readonly Tier _targetConfigurationTier;
        private readonly string _fbcEnablePerProgramParameterName;
        private readonly string _fbcModePerProgramParameterName;
        private readonly string _fbcFrequencyShiftPerProgramParameterName;
        /// <summary>
        /// Column indexes into each position's ParameterValues. They are set only in the
        /// constructor.
        /// </summary>
        private int _fbcEnableParameterIndex;
        private int _fbcModeParameterIndex;
        private int _fbcOpmFrequencyShiftIndex;
        private readonly IReadOnlyDictionary<string, int> _directionalityPerMemoryModeEnumerationValues;
        private readonly ILogicalParameter _perMemoryDirectionalityMode;
        private readonly ILogicalParameter _perMemoryTelecoilEnable;

        /// <summary>
        /// Inclusive bounds on the integer enumeration value of the per-memory directionality mode
        /// that turn directionality adaptation on.
        /// </summary>
        private const int DynamicOrAdaptiveDirectionalityModeRangeStart = 3;
        private const int DynamicOrAdaptiveDirectionalityModeRangeEnd = 6;

        /// <summary>
        /// Every identifier that GetFeatureUpgradeParameterValues reads from valuesToUpgrade. The
        /// IMU and sync identifiers are absent because they are only written.
        /// </summary>
        public IReadOnlyCollection<ParameterIdentifier> RequiredParameterValues { get; }

        /// <summary>
        /// Both bounds are inclusive in IsSourceDeviceFirmwareConfigurationVersionSupported.
        /// </summary>
        private readonly FirmwareConfigurationVersion _minimumFirmwareConfigurationVersion = FirmwareConfigurationVersion.Parse("20.1.2.0.0");
        private readonly FirmwareConfigurationVersion _maximumFirmwareConfigurationVersion = FirmwareConfigurationVersion.Parse("20.1.3.255.255");
        private readonly ParameterIdentifier _imuMotionDetectionEnableParameterName = new ParameterIdentifier("Imu", "ImuMotionDetectionEnable");
        private readonly ParameterIdentifier _e2eMotionDetectionSyncEnableParameterName = new ParameterIdentifier("System", "E2eMotionDetectionSyncEnable");
        private readonly ParameterIdentifier _memoryEnableParameterName = new ParameterIdentifier("UserInterface", "MemoryEnable");

        public ZurichActivityBasedAdaptationPresetUpgrade(
            IFittingConfigurationFeature sourceDeviceFittingConfigurationFeature,
            AdjustmentData fbcModeAdjustmentData,
            ILogicalFirmwareMetadata targetDeviceFirmwareMetadata,
            Tier targetTier,
            ICategorizedLogger log)
        {
            _log = log.ThrowIfNull(nameof(log));

            _targetConfigurationTier = targetTier.ThrowIfNull(nameof(targetTier));
            var fbcMode = fbcModeAdjustmentData.ThrowIfNull(nameof(fbcModeAdjustmentData));
            targetDeviceFirmwareMetadata.ThrowIfNull(nameof(targetDeviceFirmwareMetadata));

            _sourceDeviceFittingConfigurationFeature = sourceDeviceFittingConfigurationFeature.ThrowIfNull(nameof(sourceDeviceFittingConfigurationFeature));

            _memoryContexts = targetDeviceFirmwareMetadata.Contexts
                .Where(x => x.Id != SaMemoryContextId && x.Groups.ContainsKey(DirectionalityPerMemoryGroupId))
                .ToList();

            // Groups and parameter names are looked up in the first memory context only. The names
            // found there are then reused with every other context's name to build identifiers.
            ILogicalParameterGroup perMemoryDirectionalityGroup = _memoryContexts.First().Groups[DirectionalityPerMemoryGroupId];
            ILogicalParameterGroup perMemoryFbcGroup;
            if (!_memoryContexts.First().Groups.TryGetValue(FeedbackCancellerPerMemoryGroupId, out perMemoryFbcGroup))
            {
                _log.Error($"Could not find the FbcPerMemory group with ID {FeedbackCancellerPerMemoryGroupId} in context {_memoryContexts.First().Name}");
                throw new ArgumentException($"Could not find the FbcPerMemory group with ID {FeedbackCancellerPerMemoryGroupId} in context {_memoryContexts.First().Name}", nameof(targetDeviceFirmwareMetadata));
            }

            ILogicalParameterGroup perMemoryUiControlsGroup;
            if (!_memoryContexts.First().Groups.TryGetValue(UiControlsPerMemoryGroupId, out perMemoryUiControlsGroup))
            {
                _log.Error($"Could not find the UiControlsPerGroup group with ID {UiControlsPerMemoryGroupId} in context {_memoryContexts.First().Name}");
                throw new ArgumentException($"Could not find the UiControlsPerGroup group with ID {UiControlsPerMemoryGroupId} in context {_memoryContexts.First().Name}", nameof(targetDeviceFirmwareMetadata));
            }

            if (!perMemoryUiControlsGroup.Parameters.TryGetValue(TelecoilEnabledParameterId, out _perMemoryTelecoilEnable))
            {
                _log.Error($"Could not find the TelecoilEnable parameter with ID {TelecoilEnabledParameterId} in context {_memoryContexts.First().Name}");
                throw new ArgumentException($"Could not find the TelecoilEnable parameter with ID {TelecoilEnabledParameterId} in context {_memoryContexts.First().Name}", nameof(targetDeviceFirmwareMetadata));
            }

            _fbcEnablePerProgramParameterName = perMemoryFbcGroup.Parameters[FbcEnableParameterId].Name;
            // A definition matches when the last dot-separated segment of its ParameterName equals
            // the firmware parameter name; for example, "A.B.Name" matches "Name". Single() throws
            // unless exactly one index matches.
            _fbcEnableParameterIndex = fbcMode.PositionMapData.ParameterDefinitions.IndexesWhere(x => x.ParameterName.Split('.').Last() == perMemoryFbcGroup.Parameters[FbcEnableParameterId].Name).Single();

            _fbcModePerProgramParameterName = perMemoryFbcGroup.Parameters[FbcModeParameterId].Name;
            _fbcModeParameterIndex = fbcMode.PositionMapData.ParameterDefinitions.IndexesWhere(x => x.ParameterName.Split('.').Last() == perMemoryFbcGroup.Parameters[FbcModeParameterId].Name).Single();

            _fbcFrequencyShiftPerProgramParameterName = perMemoryFbcGroup.Parameters[FbcOpmFrequencyShiftParameterId].Name;
            _fbcOpmFrequencyShiftIndex = fbcMode.PositionMapData.ParameterDefinitions.IndexesWhere(x => x.ParameterName.Split('.').Last() == perMemoryFbcGroup.Parameters[FbcOpmFrequencyShiftParameterId].Name).Single();

            // Single() throws unless exactly one position is named SubtleAdaptation.
            _subtleAdaptationValues = fbcMode.PositionMapData.Values.Single(x => x.Position == SubtleAdaptationPositionName);
            _candidatePositionsOtherThanSubtle = fbcMode.PositionMapData.Values.Where(x => x.ParameterValues[_fbcEnableParameterIndex] == _subtleAdaptationValues.ParameterValues[_fbcEnableParameterIndex] &&
                                                                                          x.ParameterValues[_fbcModeParameterIndex] == _subtleAdaptationValues.ParameterValues[_fbcModeParameterIndex] &&
                                                                                          x.Position != SubtleAdaptationPositionName).ToList();

            // If a candidate carried the same frequency shift string as Subtle, the distance
            // comparison in GetFeatureUpgradeParameterValues could never pick Subtle, so
            // construction fails here instead.
            if (_candidatePositionsOtherThanSubtle.Any(x => x.ParameterValues[_fbcOpmFrequencyShiftIndex] == _subtleAdaptationValues.ParameterValues[_fbcOpmFrequencyShiftIndex] && x.Position != _subtleAdaptationValues.Position))
            {
                _log.Error("The " + _subtleAdaptationValues.Position + " position did not have distinct parameter values defined for " + perMemoryFbcGroup.Parameters[FbcOpmFrequencyShiftParameterId].Name + "; we can't differentiate between FBC positions based on that parameter.");
                throw new InvalidOperationException("The " + _subtleAdaptationValues.Position + " position did not have distinct parameter values defined for " + perMemoryFbcGroup.Parameters[FbcOpmFrequencyShiftParameterId].Name + "; we can't differentiate between FBC positions based on that parameter.");
            }

            // bool.Parse throws for any string other than a case-insensitive "True" or "False".
            var subtleAdaptationFbcEnable = bool.Parse(_subtleAdaptationValues.ParameterValues[_fbcEnableParameterIndex]);
            _requiredParameterValuesToPossiblyBeSubtleFbcAdaptation = new DigitalInstrumentValues();
            // ToDictionary throws if two memory contexts share a name. Because a later Equals
            // check compares boxed objects, the caller's enable values must be bools and its mode
            // values must be strings for a match.
            _requiredParameterValuesToPossiblyBeSubtleFbcAdaptation.AddRange(new DigitalInstrumentValues(
                _memoryContexts.ToDictionary(
                    x => new ParameterIdentifier(x.Name, perMemoryFbcGroup.Parameters[FbcEnableParameterId].Name),
                    y => (object)subtleAdaptationFbcEnable)));

            _requiredParameterValuesToPossiblyBeSubtleFbcAdaptation.AddRange(new DigitalInstrumentValues(
                _memoryContexts.ToDictionary(
                    x => new ParameterIdentifier(x.Name, perMemoryFbcGroup.Parameters[FbcModeParameterId].Name),
                    y => (object)_subtleAdaptationValues.ParameterValues[_fbcModeParameterIndex])));

            _perMemoryDirectionalityMode = perMemoryDirectionalityGroup.Parameters[DirectionalityModeParameterId];
            _directionalityPerMemoryModeEnumerationValues = _perMemoryDirectionalityMode.Properties.GetEnumerationValues();

            // Parsed with the invariant culture, so "1.5,2" becomes [1.5, 2.0] whatever the
            // machine locale.
            _candidatePositionFrequencyShiftValuesOtherThanSubtle = _candidatePositionsOtherThanSubtle
                .Select(x => x.ParameterValues[_fbcOpmFrequencyShiftIndex].Split(',')
                    .Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToList()).ToList();

            _subtleAdaptationOpmFrequencyShiftValues = _subtleAdaptationValues.ParameterValues[_fbcOpmFrequencyShiftIndex].Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToList();

            var requiredParameterValues = new List<ParameterIdentifier>(_requiredParameterValuesToPossiblyBeSubtleFbcAdaptation.Count + 11)
            {
                _memoryEnableParameterName,
            };
            // The list holds MemoryEnable, then per-context FBC enable and mode, then frequency
            // shift, directionality mode and telecoil enable for each context.
            requiredParameterValues.AddRange(_requiredParameterValuesToPossiblyBeSubtleFbcAdaptation.Keys);
            requiredParameterValues.AddRange(_memoryContexts.Select(x => new ParameterIdentifier(x.Name, perMemoryFbcGroup.Parameters[FbcOpmFrequencyShiftParameterId].Name)));
            requiredParameterValues.AddRange(_memoryContexts.Select(x => new ParameterIdentifier(x.Name, _perMemoryDirectionalityMode.Name)));
            requiredParameterValues.AddRange(_memoryContexts.Select(x => new ParameterIdentifier(x.Name, _perMemoryTelecoilEnable.Name)));

            RequiredParameterValues = requiredParameterValues;
        }

        public bool IsSourceDeviceFirmwareConfigurationVersionSupported(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));

            // Comparison uses FirmwareConfigurationVersion.CompareTo. For example, 20.1.3.255.255
            // is accepted and 20.1.4.0.0 is rejected.
            if (firmwareConfigurationVersion.CompareTo(_minimumFirmwareConfigurationVersion) < 0)
            {
                return false;
            }

            if (firmwareConfigurationVersion.CompareTo(_maximumFirmwareConfigurationVersion) > 0)
            {
                return false;
            }

            return true;
        }

        public DigitalInstrumentValues GetFeatureUpgradeParameterValues(DigitalInstrumentValues valuesToUpgrade)
        {
            var featureParameterValues = new DigitalInstrumentValues();

            // initialize all affected parameters as disabled
            featureParameterValues.AddRange(new DigitalInstrumentValues(
                _memoryContexts.ToDictionary(
                    x => new ParameterIdentifier(x.Name, NewPerProgramDirectionalityImuAdaptationEnableParametername),
                    y => (object)false)));

            featureParameterValues.AddRange(new DigitalInstrumentValues(
                _memoryContexts.ToDictionary(
                    x => new ParameterIdentifier(x.Name, NewPerProgramFbcImuAdaptationEnableParametername),
                    y => (object)false)));

            // Both system-level flags start false. For tiers other than Flagship and HighEnd they
            // stay false and are returned as they are.
            var internallyAppliedDefaults = new DigitalInstrumentValues();
            internallyAppliedDefaults[_imuMotionDetectionEnableParameterName] = false;
            internallyAppliedDefaults[_e2eMotionDetectionSyncEnableParameterName] = false;
            featureParameterValues.AddRange(internallyAppliedDefaults);

            // Only Flagship and HighEnd can produce any true value. Every other tier gets the
            // all-false defaults built above.
            if (_targetConfigurationTier != Tier.Flagship && _targetConfigurationTier != Tier.HighEnd)
            {
                return featureParameterValues;
            }

            featureParameterValues[_imuMotionDetectionEnableParameterName] = true;

            // The sync flag follows whether the source device's wireless configuration reports a
            // paired aid. It reads the injected feature, not valuesToUpgrade.
            featureParameterValues[_e2eMotionDetectionSyncEnableParameterName] = _sourceDeviceFittingConfigurationFeature.WirelessConfiguration.IsAidPaired();

            // The MemoryEnable value must be a List<bool> indexed by context Id minus one. Context
            // Id 1 reads element 0.
            var memoryEnableArray = valuesToUpgrade[_memoryEnableParameterName] as List<bool>;

            // FBC motion adaptation is decided only for Flagship. For HighEnd, every FBC flag
            // keeps its initial false.
            if (_targetConfigurationTier == Tier.Flagship)
            {
                foreach (var eachContext in _memoryContexts)
                {
                    // A disabled memory skips every check, so its FBC flag keeps the initial
                    // false.
                    if (!memoryEnableArray[eachContext.Id - 1])
                    {
                        // if this memory is individually disabled, don't bother checking on this (will always get set to the default 'false')
                        continue;
                    }

                    var telecoilEnabled = new ParameterIdentifier(eachContext.Name, _perMemoryTelecoilEnable.Name);
                    // The telecoil value is unboxed as bool. When telecoil is enabled, FBC
                    // adaptation stays false for that memory even if its FBC settings match
                    // Subtle.
                    if ((bool)valuesToUpgrade[telecoilEnabled])
                    {
                        _log.Info("Telecoil is enabled for " + eachContext.Name + ", FbcImuMotionAdaptationEnable will not be set to true.");
                        continue;
                    }

                    var fbcEnable = new ParameterIdentifier(eachContext.Name, _fbcEnablePerProgramParameterName);
                    var fbcMode = new ParameterIdentifier(eachContext.Name, _fbcModePerProgramParameterName);
                    var fbcFrequencyShift = new ParameterIdentifier(eachContext.Name, _fbcFrequencyShiftPerProgramParameterName);

                    // Only this context's entries are checked. If the FBC enable or mode differs
                    // from Subtle's, the memory cannot be Subtle and its flag stays false.
                    if (_requiredParameterValuesToPossiblyBeSubtleFbcAdaptation.Where(x => x.Key.Context == eachContext.Name).All(x => valuesToUpgrade[x.Key].Equals(x.Value)))
                    {
                        // The device shift value may be any enumerable. Each element is converted
                        // to double with the invariant culture so it can be compared with the
                        // parsed vectors.
                        var currentShiftValues = (valuesToUpgrade[fbcFrequencyShift] as System.Collections.IEnumerable).GetEnumerator();
                        var deviceShiftValuesAsDoubles = new List<double>(_subtleAdaptationOpmFrequencyShiftValues.Count);
                        while (currentShiftValues.MoveNext())
                        {
                            deviceShiftValuesAsDoubles.Add(Convert.ToDouble(currentShiftValues.Current, CultureInfo.InvariantCulture));
                        }

                        // The Subtle distance is the sum of absolute differences per element. Zip
                        // stops at the shorter sequence. For example, device [1, 2] against Subtle
                        // [1, 3] gives 0 + 1 = 1.
                        var subtleAdaptationShiftDelta =
                            deviceShiftValuesAsDoubles.Zip(_subtleAdaptationOpmFrequencyShiftValues, (x, y) => Math.Abs(y - x)).Sum();
                        // Ties go against Subtle, so Subtle must be strictly closest. Continuing
                        // the example, a candidate [1, 2] scores 0, which is not above 1, so the
                        // memory is skipped.
                        if (_candidatePositionFrequencyShiftValuesOtherThanSubtle.Any(
                            c => deviceShiftValuesAsDoubles.Zip(c, (x, y) => Math.Abs(y - x)).Sum() <= subtleAdaptationShiftDelta))
                        {
                            continue;
                        }

                        // Reached only when FBC enable and mode match Subtle, telecoil is off, and
                        // the shift vector is nearer to Subtle than to every other candidate.
                        featureParameterValues[
                            new ParameterIdentifier(eachContext.Name, NewPerProgramFbcImuAdaptationEnableParametername)] =
                            true;
                    }
                }
            }

            // Directionality IMU motion adaptation is recommended if the current directionality mode is a dynamic or adaptive one
            foreach (var eachContext in _memoryContexts)
            {
                if (!memoryEnableArray[eachContext.Id - 1])
                {
                    // if this memory is individually disabled, don't bother checking on this (will always get set to the default 'false')
                    continue;
                }

                // A missing string (a null value or a non-string object, which "as" turns into
                // null) goes to the warning branch below and leaves the flag false.
                var directionalityMode = valuesToUpgrade[new ParameterIdentifier(eachContext.Name, _perMemoryDirectionalityMode.Name)] as string;

                var featureEnabled = false;
                int directionalityModeValue;
                // The mode name is mapped to its integer through the parameter's enumeration
                // values. For example, a name mapping to 4 lies within 3 through 6 and enables
                // adaptation, while one mapping to 2 does not.
                if (!string.IsNullOrEmpty(directionalityMode) && _directionalityPerMemoryModeEnumerationValues.TryGetValue(directionalityMode, out directionalityModeValue))
                {
                    featureEnabled = (directionalityModeValue >= DynamicOrAdaptiveDirectionalityModeRangeStart && directionalityModeValue <= DynamicOrAdaptiveDirectionalityModeRangeEnd);
                }
                else
                {
                    // An unknown or empty mode logs a warning and leaves the flag false instead of
                    // throwing.
                    _log.Warn("Could not determine the per-memory directionality mode of " + eachContext.Name + " using " + _perMemoryDirectionalityMode.Name + "'s value of " + directionalityMode);
                }

                // Written for every enabled memory, for both Flagship and HighEnd. It overwrites
                // the false set at the start.
                featureParameterValues[new ParameterIdentifier(eachContext.Name, NewPerProgramDirectionalityImuAdaptationEnableParametername)] = featureEnabled;
            }

            // The result holds an entry for each memory context's two adaptation flags plus the
            // two system-level flags.
            return featureParameterValues;
        }
    }
}
