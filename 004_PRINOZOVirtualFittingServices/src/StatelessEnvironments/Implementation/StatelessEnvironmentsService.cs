/*
 * Builds stateless environment presets by passing each request through a fixed list of feature
 * sub-services. GetParametersToRead checks the source preset index and the environment, then loads
 * feature data and the preset configuration. Every sub-service fetches its position maps before
 * any of them is asked for identifiers, and the identifiers are collected for the target Memory
 * context and the other four Memory contexts. ApplyEnvironmentToParameters copies the starting
 * values and moves Memory-context and element-indexed identifiers onto the destination preset. It
 * then lets each sub-service change that one shared collection in list order. Common is a lazily
 * created shared instance that uses the default sub-service list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation
{
    public class StatelessEnvironmentsService : IStatelessEnvironmentsService
    {
        /// <summary>
        /// Both public methods go through this list in order. In ApplyEnvironmentToParameters every
        /// sub-service gets the same collection, so a later sub-service sees what earlier ones
        /// changed.
        /// </summary>
        private readonly IReadOnlyList<IStatelessEnvironmentsSubService> _subServices;

        /// <summary>
        /// This method supports internal unit testing
        /// </summary>
        public StatelessEnvironmentsService(IReadOnlyList<IStatelessEnvironmentsSubService> subServicesOverride = null)
        {
            // When no override is passed, the twelve default sub-services are used. An empty
            // override list makes GetParametersToRead return nothing and leaves
            // ApplyEnvironmentToParameters with only the remapped starting values.
            _subServices = subServicesOverride ?? new List<IStatelessEnvironmentsSubService>
                                                  {
                                                      new AECStatelessEnvironmentsSubService(),
                                                      new AudioInputStatelessEnvironmentsSubService(), 
                                                      new DirectionalityStatelessEnvironmentsSubService(), 
                                                      new EnvironmentsStatelessEnvironmentsSubService(), 
                                                      new FeedbackCancellationStatelessEnvironmentsSubService(), 
                                                      new FrequencyTranslationStatelessEnvironmentsSubService(), 
                                                      new GainAcclimationStatelessEnvironmentsSubService(), 
                                                      new MecoStatelessEnvironmentsSubService(), 
                                                      new PresetEnabledStatelessEnvironmentsSubService(),
                                                      new StreamingStatelessEnvironmentsSubService(), 
                                                      new TinnitusStatelessEnvironmentsSubService(), 
                                                      new VolumeControlStatelessEnvironmentsSubService()
                                                  };
        }

        /// <summary>
        /// Backing field for Common. ThreadSafe.LazyInit fills it on first access using the
        /// parameterless constructor, so the shared instance always has the default sub-service
        /// list.
        /// </summary>
        private static IStatelessEnvironmentsService _common;

        public static IStatelessEnvironmentsService Common => ThreadSafe.LazyInit(ref _common, () => new StatelessEnvironmentsService());

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, EnvironmentName environmentName, int sourcePresetIndex)
        {
            // The index picks one of the five Memory contexts built below. It is checked against 0
            // and 4 before any data access, and the RemoveAt call later needs a value in that
            // range.
            sourcePresetIndex.ThrowIfOutOfBounds(nameof(sourcePresetIndex), 0, 4);

            if (!EnvironmentIsSupported(environmentName))
            {
                // The double cast turns the environment into its string name for the message.
                throw new NotImplementedException("This method does not accept an Environment of " + (string)(StringEnumerationBase)environmentName);
            }

            // Feature data is looked up for the configuration's default firmware configuration
            // version, as done in GetFeatureData.
            var featureData = GetFeatureData(hearingAidConfigurationKey, dataAccess);
            var presetConfiguration = dataAccess.GetRepository<IPresetConfigurationDataProvider>().GetPresetConfiguration(hearingAidConfigurationKey.HearingAidConfigurationId);

            foreach (var subService in _subServices)
            {
                // This loop finishes for every sub-service before the second loop asks any of them
                // for identifiers.
                subService.FetchPositionMaps(featureData, presetConfiguration, sourcePresetIndex, environmentName);
            }

            // Preset indexes are zero-based but context names are one-based: index 2 gives
            // "Memory3".
            string identifierContextForTargetPreset = "Memory" + (sourcePresetIndex + 1).ToString(CultureInfo.InvariantCulture);
            var presetsContextsToCopy = new List<string> { "Memory1", "Memory2", "Memory3", "Memory4", "Memory5" };
            // Removes the source preset's context, so index 2 leaves Memory1, Memory2, Memory4 and
            // Memory5.
            presetsContextsToCopy.RemoveAt(sourcePresetIndex);

            var outputParameterIdentifiers = new List<ParameterIdentifier>();
            foreach (var subService in _subServices)
            {
                // Results are joined in sub-service order. Identifiers returned by more than one
                // sub-service are not merged.
                outputParameterIdentifiers.AddRange(subService.GetParametersToRead(hearingAidConfigurationKey, dataAccess, environmentName, sourcePresetIndex, identifierContextForTargetPreset, presetsContextsToCopy));
            }

            return outputParameterIdentifiers;
        }

        public DigitalInstrumentValues ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues startingParameterValues,
                                                                    EnvironmentName environmentName, int destinationPresetIndex, 
                                                                    IHearingAidConfigurationFactory hearingAidConfigurationFactoryOverride = null)
        {
            if (!EnvironmentIsSupported(environmentName))
            {
                throw new NotImplementedException("This method does not accept an Environment of " + (string)(StringEnumerationBase)environmentName);
            }

            // Uses the same one-based naming as GetParametersToRead: destination index 0 gives
            // "Memory1".
            var identifierContextForTargetPreset = "Memory" + (destinationPresetIndex + 1).ToString(CultureInfo.InvariantCulture);
            // Tests can pass their own factory; otherwise the shared
            // HearingAidConfigurationFactory.Common builds the configuration once for all
            // sub-services.
            var hearingAidConfiguration = (hearingAidConfigurationFactoryOverride ?? HearingAidConfigurationFactory.Common).CreateHearingAidConfiguration(hearingAidConfigurationKey, dataAccess);
            // This is the returned collection. It starts empty, sized to the number of starting
            // values, and is filled by the loop below.
            var changesToApply = new DigitalInstrumentValues(startingParameterValues.Count);

            // (value object) clone
            var dataToApplyWorkingSet = new DigitalInstrumentValues(startingParameterValues.Count);

            // The current implementation utilizes List with an Iterations per Enumeration on InstrumentValues which strips out the element.  The ConvertTo/From ParameterValueEntity steps ensures consistency and not sacrificing performance in the manner.
            var entities = InstrumentValuesConverter.Common.ConvertInstrumentValuesToParameterValueEntities(startingParameterValues);
            // The loop below reads this working set rather than startingParameterValues itself.
            InstrumentValuesConverter.Common.ConvertParameterValueEntitiesToInstrumentValues(entities, dataToApplyWorkingSet);

            foreach (var value in dataToApplyWorkingSet)
            {
                // Any context with the ordinal prefix "Memory", for example Memory2, is rewritten
                // to the destination context and keeps its parameter name. So values from
                // whichever preset was read land on the destination preset.
                if (value.Key.Context.StartsWith("Memory", StringComparison.Ordinal))
                {
                    var targetIdentifier = new ParameterIdentifier(identifierContextForTargetPreset, value.Key.Name);
                    changesToApply.Add(targetIdentifier, value.Value);
                }
                else if (value.Key.Element.HasValue) // channel or tinnitus band
                {
                    // NOTE, if we ever have sub group channel parameters in stateless presets, we are going to need a mechanism for flowing through the subgroup channel index
                    // and not assuming 0.
                    var targetIdentifier = new ParameterIdentifier(value.Key.Context, value.Key.Name, destinationPresetIndex);
                    // The element is replaced by the destination preset index. For example,
                    // element 3 with destination 1 becomes element 1 in the same context and name.
                    changesToApply.Add(targetIdentifier, value.Value);
                }
                else
                {
                    // Identifiers that have neither a Memory context nor an element are copied
                    // unchanged.
                    changesToApply.Add(value);
                }
            }

            foreach (var subService in _subServices)
            {
                // Every sub-service gets the already remapped collection, the target context name
                // and the single configuration built above.
                subService.ApplyEnvironmentToParameters(hearingAidConfigurationKey, dataAccess, changesToApply, environmentName, destinationPresetIndex, identifierContextForTargetPreset, hearingAidConfiguration);
            }

            return changesToApply;
        }

        /// <summary>
        /// Feature data keyed by name, read from the hearing-aid feature data repository for the
        /// default firmware configuration version of this configuration.
        /// </summary>
        private static IReadOnlyDictionary<string, FeatureData> GetFeatureData(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess)
        {
            var featureDataRepository = dataAccess.GetRepository<IHearingAidFeatureDataProvider>();
            FirmwareConfigurationVersion firmwareConfigurationVersion = hearingAidConfigurationKey.GetDefaultFirmwareConfigurationVersion(dataAccess);
            return featureDataRepository.GetFeatureData(hearingAidConfigurationKey.HearingAidConfigurationId, firmwareConfigurationVersion);
        }

        /// <summary>
        /// These are the nine environments both public methods accept; any other value makes them
        /// throw NotImplementedException. The method is public and static, so callers can check an
        /// environment before calling them.
        /// </summary>
        public static bool EnvironmentIsSupported(EnvironmentName environmentName)
        {
            return environmentName == EnvironmentName.MaskMode
                   || environmentName == EnvironmentName.SmallGroup
                   || environmentName == EnvironmentName.Restaurant
                   || environmentName == EnvironmentName.Outdoors
                   || environmentName == EnvironmentName.Traffic
                   || environmentName == EnvironmentName.Crowd
                   || environmentName == EnvironmentName.Theatre
                   || environmentName == EnvironmentName.Television
                   || environmentName == EnvironmentName.Mute;
        }
    }
}
