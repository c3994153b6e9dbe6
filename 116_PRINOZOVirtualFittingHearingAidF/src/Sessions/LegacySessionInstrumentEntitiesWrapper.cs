/*
 * Wraps one legacy session instrument record and converts its stored data into current parameter
 * values through an IParameterConverter, on demand. The fitting, audiology and engineering
 * identity sections are flattened by reflection into name/string pairs and converted as MDA
 * values. The remaining settings collections, including those under Indicators, are gathered by
 * reflection into per-memory lists of numeric values and converted against the firmware
 * configuration version. Every public property computes its result on first read and caches it in
 * a nullable field, so later reads return the same instance and later changes to the wrapped
 * record are not picked up.
 */
#nullable enable
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Parameters.Conversion;
using PRINOZO.TeldeLia.Parameters.Transformations;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
    public class LegacySessionInstrumentEntitiesWrapper
    {
        /// <summary>
        /// No conversion happens here; both arguments are only stored for the lazy properties
        /// below.
        /// </summary>
        public LegacySessionInstrumentEntitiesWrapper(LegacySessionInstrumentEntity legacySessionInstrument, IParameterConverter parameterConverter)
        {
            legacySessionInstrument.ThrowIfNull(nameof(legacySessionInstrument));

            _parameterConverter = parameterConverter;
            _legacySessionInstrument = legacySessionInstrument;
        }

        public DigitalInstrumentValues AllParameterValues
        {
            get
            {
                if (_allParameterValues == null)
                {
                    // MDA values come first and non-MDA values are appended after them, so the
                    // first read of this property triggers every conversion, including the
                    // configuration-version lookup.
                    _allParameterValues = new DigitalInstrumentValues(MdaParameterValues);
                    _allParameterValues.AddRange(NonMdaParameterValues);
                }

                return _allParameterValues;
            }
        }

        public DigitalInstrumentValues MdaParameterValues
        {
            get
            {
                if (_mdaParameterValues == null)
                {
                    // Reading the three counts forces all three identity conversions, so the
                    // capacity equals the number of values added below; for example, counts of 10,
                    // 4 and 6 give 20.
                    var numberOfValues = AudiologyIdentityValues.Count + EngineeringIdentityValues.Count +
                                         FittingIdentityValues.Count;

                    _mdaParameterValues = new DigitalInstrumentValues(numberOfValues);
                    // The values are added in the order fitting, audiology, engineering, which is
                    // the order callers see, not the order used for sizing above.
                    _mdaParameterValues.AddRange(FittingIdentityValues);
                    _mdaParameterValues.AddRange(AudiologyIdentityValues);
                    _mdaParameterValues.AddRange(EngineeringIdentityValues);
                }

                return _mdaParameterValues;
            }
        }

        /// <summary>
        /// A null audiology identity section yields an empty collection instead of an error,
        /// through GetConvertedIdentityValues. The two properties below cache their results the
        /// same way.
        /// </summary>
        public DigitalInstrumentValues AudiologyIdentityValues =>
            _audiologyIdentityValues ?? (_audiologyIdentityValues = GetConvertedIdentityValues(_legacySessionInstrument.SerializationData.AudiologyIdentity.InstrumentAudiologyIdentity,
                                                                            MdaIdentityType.Audiology, _parameterConverter));

        public DigitalInstrumentValues EngineeringIdentityValues =>
            _engineeringIdentityValues ?? (_engineeringIdentityValues = GetConvertedIdentityValues(
                                               _legacySessionInstrument.SerializationData.EngineeringIdentityMda.InstrumentEngineeringIdentityMda, MdaIdentityType.Engineering,
                                               _parameterConverter));

        public DigitalInstrumentValues FittingIdentityValues => _fittingIdentityValues ?? (_fittingIdentityValues = GetConvertedIdentityValues(
                                                                                                _legacySessionInstrument.SerializationData.FittingMda.InstrumentFittingMda, MdaIdentityType.Fitting,
                                                                                                _parameterConverter));


        public FirmwareConfigurationVersion ConfigurationVersion
        {
            get
            {
                if (_configurationVersion == null)
                {
                    LegacySessionInstrumentFirmwareConfigurationEntity firmwareConfiguration =
                        _legacySessionInstrument.SerializationData.FirmwareConfiguration.FirmwareConfiguration;

                    // The five firmware configuration fields form one version object, which
                    // NonMdaParameterValues passes to the converter together with the memories.
                    _configurationVersion = new FirmwareConfigurationVersion(firmwareConfiguration.PlatformId, firmwareConfiguration.PlatformVersion, firmwareConfiguration.FirmwareId,
                                                                             firmwareConfiguration.FittingBreakingVersion, firmwareConfiguration.FittingCompatibleVersion);
                }

                return _configurationVersion;
            }
        }

        public DigitalInstrumentValues NonMdaParameterValues
        {
            get
            {
                if (_nonMdaParameterValues == null)
                {
                    // Keys are memory names. Each value holds the parameter id/value pairs from
                    // every settings collection with a memory of that name, and empty memories are
                    // already removed.
                    IDictionary<string, IEnumerable<KeyValuePair<string, object>>> discoverSessionMemories = DiscoverSessionMemories(_legacySessionInstrument.SerializationData);

                    _nonMdaParameterValues = _parameterConverter.ConvertFirmwareParametersToDigitalDormerexParameters(discoverSessionMemories, ConfigurationVersion);
                }

                return _nonMdaParameterValues;
            }
        }

        /// <summary>
        /// Merges one memory into the dictionary by name, so same-named memories from several
        /// settings collections end up in a single list. For example, if "Memory1" already holds 3
        /// pairs and this memory yields 2 more, the entry then holds 5 pairs in that order.
        /// </summary>
        public static void ExtractParameterInfoFromInstrumentMemoryEntity(LegacySessionInstrumentMemoryEntity memory, IDictionary<string, IEnumerable<KeyValuePair<string, object>>> dictionary)
        {
            List<KeyValuePair<string, object>> memoryValues;
            if (dictionary.ContainsKey(memory.Name))
            {
                // An existing entry is copied into a new list, and that copy is stored back so the
                // values added below are concatenated to it.
                memoryValues = dictionary[memory.Name].ToList();
                dictionary[memory.Name] = memoryValues;
            }
            else
            {
                // The capacity is only an upper bound, because GetMemoryParameters yields one pair
                // per distinct id rather than one per parameter entry. The list is stored even
                // when the memory has no parameters.
                memoryValues = new List<KeyValuePair<string, object>>(memory.InstrumentParameter?.Length ?? 0);
                dictionary[memory.Name] = memoryValues;
            }

            memoryValues.AddRange(GetMemoryParameters(memory));
        }

        /// <summary>
        /// A null identity section gives an empty collection without calling the converter.
        /// Otherwise every non-null string property reachable from the section becomes an entry
        /// keyed by its bare property name, and the converter then maps these entries for the given
        /// identity type.
        /// </summary>
        public static DigitalInstrumentValues GetConvertedIdentityValues(object identity, MdaIdentityType identityType, IParameterConverter converter)
        {
            if (identity == null)
            {
                return new DigitalInstrumentValues();
            }

            Dictionary<string, string> parameters = GetStringProperties(identity).ToDictionary();
            return converter.ConvertLegacyMdaParametersToLatestParameters(identityType, parameters);
        }

        private static IDictionary<string, IEnumerable<KeyValuePair<string, object>>>
            DiscoverSessionMemories(LegacySessionInstrumentSerializationDataEntity sessionInstrument)
        {
            // Reflection scans every public property of the serialization data. The as cast turns
            // values of any other type into null, so only settings collections remain, and each
            // one contributes its InstrumentMemory. The query is deferred and runs in the foreach
            // below.
            IEnumerable<LegacySessionInstrumentMemoryEntity> memories = sessionInstrument.GetType()
                                                                                         .GetProperties()
                                                                                         .Select(property => new { property,
                                                                                                                   propertyValue = property.GetValue(sessionInstrument,
                                                                                                                                                     null) as
                                                                                                                       LegacySessionInstrumentSettingsCollectionEntity })
                                                                                         .Where(a => a.propertyValue != null)
                                                                                         .Select(a => a.propertyValue.InstrumentParameterSettings.InstrumentMemory);

            // Indicators is scanned the same way, and its memories are appended after the
            // top-level ones, so they are merged last into same-named entries.
            if (sessionInstrument.Indicators != null)
            {
                IEnumerable<LegacySessionInstrumentMemoryEntity> indicatorsMemories = sessionInstrument.Indicators.GetType()
                                                                                                       .GetProperties()
                                                                                                       .Select(property => new
                                                                                                       {
                                                                                                           property,
                                                                                                           propertyValue = property.GetValue(
                                                                                                                                        sessionInstrument.Indicators, null) as
                                                                                                               LegacySessionInstrumentSettingsCollectionEntity
                                                                                                       })
                                                                                                       .Where(a => a.propertyValue != null)
                                                                                                       .Select(a => a.propertyValue.InstrumentParameterSettings.InstrumentMemory);

                memories = memories.Concat(indicatorsMemories);
            }


            var mems = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>();
            foreach (LegacySessionInstrumentMemoryEntity memory in memories)
            {
                ExtractParameterInfoFromInstrumentMemoryEntity(memory, mems);
            }

            // Remove any memories without any values
            foreach (string key in new List<string>(mems.Keys))
            {
                // The keys are iterated from a copy because removing entries while enumerating the
                // dictionary's own Keys throws InvalidOperationException. An entry is empty when
                // every memory merged into it had a null or empty InstrumentParameter.
                if (!mems[key].Any())
                {
                    mems.Remove(key);
                }
            }

            return mems;
        }

        /// <summary>
        /// Lazily yields one pair per distinct parameter id, parsing each value with the invariant
        /// culture so that "2.5" always means two and a half. Unparsable text throws
        /// FormatException while the sequence is being enumerated. A single entry becomes a double;
        /// several entries become a double[] in channel order. For example, id "G" with channel 1 =
        /// "2.5" and channel 0 = "1.0" yields ("G", [1.0, 2.5]).
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> GetMemoryParameters(LegacySessionInstrumentMemoryEntity instrumentMemory)
        {
            if (instrumentMemory.InstrumentParameter != null)
            {
                IEnumerable<IGrouping<string, LegacySessionInstrumentParameterEntity>> valuesGroupedByParamId =
                    instrumentMemory.InstrumentParameter.GroupBy(param => param.Id);
                foreach (IGrouping<string, LegacySessionInstrumentParameterEntity> grouping in valuesGroupedByParamId)
                {
                    LegacySessionInstrumentParameterEntity[] channelSortedValues = grouping.OrderBy(entity => entity.Channel).ToArray();

                    if (channelSortedValues.Length == 1)
                    {
                        yield return new KeyValuePair<string, object>(grouping.Key, double.Parse(channelSortedValues[0].Value, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        yield return new KeyValuePair<string, object>(grouping.Key,
                                                                      channelSortedValues.Select(cv => double.Parse(cv.Value, CultureInfo.InvariantCulture)).ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Walks the object graph depth first. String-typed properties are recorded under their own
        /// name, any other non-null value is searched recursively, and null values are skipped.
        /// Because the names carry no path, nested objects with same-named string properties
        /// produce duplicate keys.
        /// </summary>
        private static IList<KeyValuePair<string, string>> GetStringProperties(object parent)
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var property in parent.GetType().GetProperties())
            {
                object propVal = property.GetValue(parent, null);
                if (propVal != null)
                {
                    if (property.PropertyType == typeof(string))
                    {
                        list.Add(new KeyValuePair<string, string>(property.Name, (string)propVal));
                    }
                    else
                    {
                        list.AddRange(GetStringProperties(propVal));
                    }
                }
            }

            return list;
        }

        private readonly LegacySessionInstrumentEntity _legacySessionInstrument;
        private readonly IParameterConverter _parameterConverter;
        /// <summary>
        /// Null until the matching property is first read.
        /// </summary>
        private DigitalInstrumentValues? _allParameterValues;
        private DigitalInstrumentValues? _mdaParameterValues;
        private DigitalInstrumentValues? _audiologyIdentityValues;
        private DigitalInstrumentValues? _engineeringIdentityValues;
        private DigitalInstrumentValues? _fittingIdentityValues;
        private FirmwareConfigurationVersion? _configurationVersion;
        private DigitalInstrumentValues? _nonMdaParameterValues;
    }
}
