/*
 * Decides which instrument parameters a reset to factory settings must leave untouched, and
 * separates anchored values by whether they depend on the EA model.
 * ParametersThatNeedToBePreserved builds the keep-list in one of two ways. On Piccolo platforms it
 * uses context-qualified identifiers plus every parameter of two firmware metadata groups; on
 * other platforms it mostly uses bare names. RemoveParametersThatNeedToBePreserved removes that
 * list from a set of instrument values. GetParametersByEaModelDependency filters anchored values
 * against a fixed two-entry set chosen per platform. The only shared state is the read-only list
 * of group ids.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.Fitting.Services.ResetToFactorySettings.Implementation
{
    public static class ResetToFactoryParameterPreserver
    {
        private const int DioConfigurationGroupId = 5;
        private const int BleSwmPinMapGroupId = 1169;

        /// <summary>
        /// Stored as ushort to match the key type of a context's Groups; both int constants fit, so
        /// they convert implicitly.
        /// </summary>
        private static readonly IReadOnlyCollection<ushort> _groupIdsToPreserve =
            new List<ushort> { DioConfigurationGroupId, BleSwmPinMapGroupId };

        /// <summary>
        /// Walks every context and, for each of the two group ids that the context actually
        /// contains, adds one identifier per parameter as (context name, parameter name). Contexts
        /// lacking a group are skipped, and duplicates are not removed here. The capacity of 32
        /// only pre-sizes the list.
        /// </summary>
        public static IReadOnlyCollection<ParameterIdentifier> GetDioAndBleRadioPinParameters(ILogicalFirmwareMetadata metadata)
        {
            var parameters = new List<ParameterIdentifier>(32);

            foreach (var eachContext in metadata.Contexts)
            {
                foreach (int eachGroupId in _groupIdsToPreserve)
                {
                    if (eachContext.Groups.TryGetValue((ushort) eachGroupId, out var group))
                    {
                        parameters.AddRange(group.Parameters.Values.Select(x => new ParameterIdentifier(eachContext.Name, x.Name)));
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// On Piccolo, metadata is required and the fixed names are kept only if present in
        /// availableSimpleParameterNames. Unlike those names, the pin-group parameters are added
        /// without that check. The non-Piccolo branch ignores isCrosTransmitter, the metadata and
        /// additionalParametersToPreserve.
        /// </summary>
        internal static IReadOnlyCollection<ParameterIdentifier> ParametersThatNeedToBePreserved(
            bool isPiccolo,
            bool isCrosTransmitter,
            IReadOnlyCollection<ParameterIdentifier> availableSimpleParameterNames,
            ILogicalFirmwareMetadata piccoloFirmwareMetadata,
            IReadOnlyCollection<ParameterIdentifier> additionalParametersToPreserve = null)
        {
            if (isPiccolo)
            {
                piccoloFirmwareMetadata.ThrowIfNull(nameof(piccoloFirmwareMetadata));

                var parameterNamesToMaintain = new ParameterIdentifier[]
                    {
                        new ParameterIdentifier("Indicator", "IndicatorId"),
                        new ParameterIdentifier("Indicator", "IndicatorLength"),
                        new ParameterIdentifier("Indicator", "SpeechSetIdentifier"),
                        new ParameterIdentifier("System", "BatteryLevelKneePointVoltage"),
                        new ParameterIdentifier("System", "LowBatteryThreshold"),
                        new ParameterIdentifier("System", "LowBatteryWhileStreamingThreshold"),
                        new ParameterIdentifier("System", "StandardBatteryCapacity")
                    }
                    .Where(parameterName => availableSimpleParameterNames.Contains(parameterName))
                    .ToList(32);

                // Matches on Name alone with exact equality, so a parameter of that name in any
                // context is kept.
                if (isCrosTransmitter)
                {
                    parameterNamesToMaintain.AddRange(
                        availableSimpleParameterNames.Where(p => p.Name.Equals("WiCrosStreamingMicMode")));
                    parameterNamesToMaintain.AddRange(
                        availableSimpleParameterNames.Where(p => p.Name.Equals("BalanceDefaultIndex")));
                }

                // Add BLE and DIO pin parameters
                parameterNamesToMaintain.AddRange(GetDioAndBleRadioPinParameters(piccoloFirmwareMetadata));

                // Extra identifiers are kept only if available. Distinct runs only in this branch,
                // so without extras, repeats from the earlier steps stay in the result.
                if (additionalParametersToPreserve != null && additionalParametersToPreserve.Count > 0)
                {
                    parameterNamesToMaintain.AddRange(additionalParametersToPreserve.Where(x => availableSimpleParameterNames.Contains(x)));
                    parameterNamesToMaintain = parameterNamesToMaintain.Distinct().ToList();
                }
                return parameterNamesToMaintain.AsReadOnlyList();
            }

            // Non-Piccolo parameters are looked up by name alone, and each match becomes a
            // single-name identifier.
            var simpleParameterPortionOfStreamConfigurationParameters =
                new[]
                    {
                        "IndicatorID",
                        "IndicatorLength",
                        "SpeechSetIdentifier"
                    }
                    .Where(parameterName => availableSimpleParameterNames.Contains(parameterName))
                    .Select(parameterName => new ParameterIdentifier(parameterName));

            // Contains is a substring test, so every available name holding this text is kept,
            // e.g. one with a prefix or suffix around it.
            var e2eXStreamConfigurationParameters = availableSimpleParameterNames
                .Where(p => p.Name.Contains("StrmE2EXStreamingMicMode"));

            // Also a substring match, so every balance-position variant that is available is
            // preserved.
            var associatedBalanceParameters = availableSimpleParameterNames
                .Where(p => p.Name.Contains("BalanceControlPosition"));

            var physicalAdapterParameters = new[]
                {
                    "HA_ID",
                    "Nfmi_Id"
                }
                .Where(parameterName => availableSimpleParameterNames.Contains(parameterName))
                .Select(parameterName => new ParameterIdentifier(parameterName));

            var sensingParameters = new[]
                {
                    "EnvDetMaximumMNGainReductionLevel",
                    "EnvDetMaximumWNDGainReductionLevel",
                    "EnvDetMaximumWNOGainReductionLevel",
                    "EnvDetMinimumMNGainReductionLevels",
                    "EnvDetMinimumWNDGainReductionLevel",
                    "EnvDetMinimumWNOGainReductionLevels",
                    "EnvDetMinimumSignalLevel"
                }
                .Where(parameterName => availableSimpleParameterNames.Contains(parameterName))
                .Select(parameterName => new ParameterIdentifier(parameterName));

            // The Concat chain is lazy until AsReadOnlyList materialises it. Groups appear in this
            // order and duplicates are not removed.
            return simpleParameterPortionOfStreamConfigurationParameters
                .Concat(e2eXStreamConfigurationParameters)
                .Concat(associatedBalanceParameters)
                .Concat(physicalAdapterParameters)
                .Concat(sensingParameters)
                .AsReadOnlyList();
        }

        /// <summary>
        /// Modifies the passed instrumentValues in place and returns the same instance, so the
        /// caller's object no longer holds the preserved entries afterwards.
        /// </summary>
        internal static ModeledInstrumentValues RemoveParametersThatNeedToBePreserved(
            bool isPiccolo,
            bool isCrosTransmitter,
            ModeledInstrumentValues instrumentValues,
            IReadOnlyCollection<ParameterIdentifier> availableSimpleParameterNames,
            ILogicalFirmwareMetadata metadata,
            IReadOnlyCollection<ParameterIdentifier> additionalParametersToPreserve = null)
        {
            var parametersToPreserve =
                ParametersThatNeedToBePreserved(isPiccolo, isCrosTransmitter, availableSimpleParameterNames, metadata, additionalParametersToPreserve);

            foreach (var parameterIdentifier in parametersToPreserve)
            {
                instrumentValues.Remove(parameterIdentifier);
            }

            return instrumentValues;
        }

        /// <summary>
        /// With dependsOnEaModel true, keeps only anchored values whose key is in the EA-model set;
        /// with false, keeps the rest and also copies every partial value. Calling it once each way
        /// therefore splits the anchored values in two, and the partial values go only to the false
        /// half. For example, on Piccolo, the keys (FbcCalibration, FbcStimulusScalar) and (System,
        /// Gain) split into the first for true and the second plus partials for false.
        /// </summary>
        internal static IAnchoredInstrumentElementValues GetParametersByEaModelDependency(IAnchoredInstrumentElementValues anchoredInstrumentElementValues, FirmwareConfigurationVersion firmwareConfigurationVersion, bool dependsOnEaModel)
        {
            HashSet<ParameterIdentifier> parameterIdentifiersThatNeedEaModelUpdate = GetParameterIdentifiersThatNeedEaModelUpdate(firmwareConfigurationVersion);

            var filteredAnchoredInstrumentValues = anchoredInstrumentElementValues.AnchoredInstrumentValues.Where(
                x => (parameterIdentifiersThatNeedEaModelUpdate.Contains(x.Key) == dependsOnEaModel)).ToArray();

            // A new container is built, so the input object's contents are not changed.
            var anchoredInstrumentElementValuesCopy = new AnchoredInstrumentElementValues();
            anchoredInstrumentElementValuesCopy.AnchoredInstrumentValues.AddRange(
                new AnchoredInstrumentValues(filteredAnchoredInstrumentValues));

            if (!dependsOnEaModel)
            {
                foreach (var partialParameter in anchoredInstrumentElementValues.PartialInstrumentValues)
                {
                    anchoredInstrumentElementValuesCopy.PartialInstrumentValues.Add(partialParameter);
                }
            }

            return anchoredInstrumentElementValuesCopy;
        }

        /// <summary>
        /// The platform decides whether the two identifiers carry a context name. Piccolo uses
        /// FbcCalibration and System contexts, while other platforms use bare names. A lookup
        /// therefore only matches keys shaped the same way.
        /// </summary>
        private static HashSet<ParameterIdentifier> GetParameterIdentifiersThatNeedEaModelUpdate(
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            var isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

            ParameterIdentifier TalnomexStimulusScalarParameterIdentifier = isPiccolo ?
                new ParameterIdentifier("FbcCalibration",
                "FbcStimulusScalar") :
                new ParameterIdentifier("TALNOMEXStimulusScalar");

            ParameterIdentifier SelfCheckStimulusLevelParameterIdentifier = isPiccolo ?
                new ParameterIdentifier("System", "SelfCheckStimulusLevel") :
                new ParameterIdentifier("SelfCheckStimulusLevel");

            return new HashSet<ParameterIdentifier>(new ParameterIdentifier[]
            {
                TalnomexStimulusScalarParameterIdentifier,
                SelfCheckStimulusLevelParameterIdentifier,
            });
        }

    }
}
