/*
 * Holds a list of pairs, each linking a firmware version to a configuration version, and answers
 * lookups in both directions by scanning the list in order. Under OptIn, Newtonsoft.Json reads and
 * writes only the members marked JsonProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersionMapping
{
    /// <summary>
    /// Which fitting configuration version each firmware version carries.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FirmwareVersionMap
    {
        [JsonProperty]
        public List<FirmwareVersionMapEntry> Entries { get; set; } = new List<FirmwareVersionMapEntry>();

        /// <summary>
        /// Throws KeyNotFoundException for a firmware version the map does not list.
        /// </summary>
        public FirmwareConfigurationVersion GetConfigurationVersionOrThrow(FirmwareVersion firmwareVersion)
        {
            // FirstOrDefault stops at the first match, so when a firmware version is listed twice,
            // later entries are ignored. The match uses FirmwareVersion's == operator.
            var entry = Entries.FirstOrDefault(e => e.FirmwareVersion == firmwareVersion);
            if (entry == null)
            {
                throw new KeyNotFoundException(FormattableString.Invariant($"The firmware version {firmwareVersion} is not in the firmware version map."));
            }

            return entry.ConfigurationVersion;
        }

        public IEnumerable<FirmwareVersion> GetFirmwareVersionsForConfiguration(FirmwareConfigurationVersion configurationVersion)
        {
            // A reverse lookup can give several firmware versions or none. The query is deferred,
            // so it reads Entries when it is enumerated, not when it is called.
            return Entries.Where(e => configurationVersion.Equals(e.ConfigurationVersion)).Select(e => e.FirmwareVersion);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class FirmwareVersionMapEntry
    {
        [JsonProperty]
        public FirmwareVersion FirmwareVersion { get; set; }

        [JsonProperty]
        public FirmwareConfigurationVersion ConfigurationVersion { get; set; }
    }
}
