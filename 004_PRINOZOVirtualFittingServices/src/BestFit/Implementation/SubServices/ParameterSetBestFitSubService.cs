/*
 * Loads the best-fit parameter values for the configured hearing aid and firmware version,
 * converts the anchored instrument values to modeled values through the electro-acoustic model,
 * removes parameters that must not be applied, and passes the result to the serialization
 * orchestrator to deserialize. ApplyBestFit rejects a set that has any partially specified
 * parameter before any conversion happens. The filtering step removes a fixed list of identifiers.
 * It also removes the machine and wind gain-reduction parameters that belong to presets other than
 * the requested one, so only that preset's copies survive. The target argument is not read.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Services.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class ParameterSetBestFitSubService : IParameterSetBestFitSubService
    {
        [NeedsDependency]
        private readonly IParameterSetProvider _parameterSetProvider;
        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;
        /// <summary>
        /// Optional dependency that may be null; RemoveIgnoredParameters reaches it only through
        /// null-conditional access, so a missing feature means no preset-related parameters are
        /// removed.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        public ParameterSetBestFitSubService(FirmwareConfigurationVersion firmwareConfigurationVersion, IHearingAidConfiguration hearingAidConfiguration)
        {
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
        }

        public void ApplyBestFit(int presetIndex, ITarget target)
        {
            var bestFitParameterValues = _parameterSetProvider.GetBestFitParameterValues(_hearingAidConfiguration, _firmwareConfigurationVersion);

            // A single parameter missing some element values makes the whole set unusable; the
            // exception reports how many there are, and nothing is deserialized.
            if (bestFitParameterValues.PartialInstrumentValues.Any())
            {
                throw new InvalidOperationException($"Best fit parameters are invalid.  They contain {bestFitParameterValues.PartialInstrumentValues.Count} parameters that are missing some element values.");
            }

            // The lambda passed to Map runs RemoveIgnoredParameters with this call's preset index,
            // and the filtered values are what get deserialized.
            var modeledInstrumentValues = bestFitParameterValues.AnchoredInstrumentValues.ToModeledValues(_electroAcousticModel)
                .Map(x => RemoveIgnoredParameters(x, presetIndex));

            _serializationOrchestrator.Deserialize(modeledInstrumentValues);
        }

        /// <summary>
        /// Removes entries from the passed values in place and returns that same instance.
        /// </summary>
        private ModeledInstrumentValues RemoveIgnoredParameters(ModeledInstrumentValues modeledInstrumentValues, int presetIndex)
        {
            foreach (var parameterIdentifier in GetParameterIdentifiersToRemoveFromBestFitParameters())
            {
                modeledInstrumentValues.Remove(parameterIdentifier);
            }

            // Collects the parameter names behind the requested preset's machine and wind
            // gain-reduction position maps; a null feature, preset, adjustment or map adds
            // nothing, so the set can be partial or empty.
            var presetRelatedParametersToRemove = new HashSet<string>(GetParametersFromPositionMap(_aecFeature?.FeaturePresets[presetIndex]
                                                                                                      ?.MachineGainReductionLevel
                                                                                                      ?.PositionMap)
                                                                     .Concat(GetParametersFromPositionMap(_aecFeature?.FeaturePresets[presetIndex]
                                                                                                          ?.WindGainReductionLevel
                                                                                                          ?.PositionMap)));

            // An entry is removed only if it is tied to a preset, that preset is not presetIndex,
            // and its name is in the set. Example: with presetIndex 1, a matching name on preset 2
            // is removed, while the same name on preset 1 or on a preset-less entry stays. ToList
            // copies the keys first, so removing entries does not change the collection being
            // enumerated.
            foreach (var presetRelatedParameterIdentifier in modeledInstrumentValues.Keys
                                                                                    .Where(x => x.Preset != null && x.Preset != presetIndex && presetRelatedParametersToRemove.Contains(x.Name))
                                                                                    .ToList())
            {
                modeledInstrumentValues.Remove(presetRelatedParameterIdentifier);
            }

            return modeledInstrumentValues;
        }

        /// <summary>
        /// Builds a new list on each call, holding the one identifier that is removed whatever the
        /// preset.
        /// </summary>
        private static IReadOnlyList<ParameterIdentifier> GetParameterIdentifiersToRemoveFromBestFitParameters()
        {
            return new List<ParameterIdentifier>
            {
                (ParameterIdentifier)"RemoteControlSpecialFeatureSel",
            };
        }

        private static IEnumerable<string> GetParametersFromPositionMap<T>(Features.Framework.PositionMaps.IPositionMap<T> positionMap)
        {
            // A null map, or one with no identifiers, yields an empty sequence, so the Concat and
            // HashSet above still work when an adjustment is absent.
            if (positionMap is null || positionMap.ParameterIdentifiers.Count == 0)
            {
                return Enumerable.Empty<string>();
            }

            return positionMap.ParameterIdentifiers.Select(x => x.Name);
        }
    }
}
