/*
 * A custom preset as read from the cloud service. JSON fields bind to the properties, and the left
 * and right footprints arrive as strings. The DigitalInstrumentValues properties deserialize those
 * strings on every read and serialize on every write, through one lazily created serializer per
 * instance. Either the "identifier" or the "Id" key fills Identifier.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class CustomPresetGetInfo
    {

        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// Write-only, so Json.NET can fill it when reading but never writes an "Id" key. The value
        /// lands in Identifier, so whichever of "identifier" and "Id" comes later in the JSON wins.
        /// </summary>
        [JsonProperty("Id")]
        public string Id
        {
            set
            {
                Identifier = value;
            }
        }
        
        [JsonProperty("leftFootprint")]
        public string LeftParameters { get; set; }

        /// <summary>
        /// Nothing is cached: each get deserializes LeftParameters again, and null or empty text
        /// gives null. Edits to the returned object do not change LeftParameters until the object
        /// is assigned back through the setter.
        /// </summary>
        [JsonIgnore()]
        public DigitalInstrumentValues LeftDigitalInstrumentValues
        {
            get
            {
                if (!string.IsNullOrEmpty(LeftParameters))
                {
                    return _serializer.Value.DeserializeFromString(LeftParameters);
                }

                return null;
            }
            set
            {
                // Assigning null clears the footprint text instead of serializing it.
                LeftParameters = value == null ? null : _serializer.Value.SerializeToString(value);

            }
        }

        [JsonProperty("rightFootprint")]
        public string RightParameters { get; set; }

        /// <summary>
        /// Works like the left side, but over RightParameters.
        /// </summary>
        [JsonIgnore()]
        public DigitalInstrumentValues RightDigitalInstrumentValues
        {
            get
            {
                if (!string.IsNullOrEmpty(RightParameters))
                {
                    return _serializer.Value.DeserializeFromString(RightParameters);
                }

                return null;
            }
            set
            {
                RightParameters = value == null ? null : _serializer.Value.SerializeToString(value);

            }
        }

        /// <summary>
        /// Both times are raw longs; nothing here turns them into dates.
        /// </summary>
        [JsonProperty("createdDateTime")]
        public long CreatedDateTime { get; set; }

        [JsonProperty("lastLoadedDateTime")]
        public long LastLoadedDateTime { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// These nullable ints stay null when the JSON key is absent or null, rather than becoming
        /// 0.
        /// </summary>
        [JsonProperty("image")]
        public int? Image { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("environment")]
        public int? Environment { get; set; }

        [JsonProperty("sortOrder")]
        public string SortOrder { get; set; }

        [JsonProperty("parentMemoryIndex")]
        public int? ParentMemoryIndex { get; set; }

        [JsonProperty("intent")]
        public int? Intent { get; set; }

        [JsonProperty("acousticEnvironmentID")]
        public int? AcousticEnvironmentId { get; set; }

        [JsonProperty("leftFirmwareVersion")]
        public string LeftFirmwareVersion { get; set; }
        [JsonProperty("rightFirmwareVersion")]
        public string RightFirmwareVersion { get; set; }


        /// <summary>
        /// These keys use the long leftLogicalParameterInterfaceVersion names, while
        /// CustomPresetUpdateInfo uses leftLpiVersion for the same properties, so the two types do
        /// not read each other's JSON for these fields.
        /// </summary>
        [JsonProperty("leftLogicalParameterInterfaceVersion")]
        public string LeftLogicalParameterInterfaceVersion { get; set; }

        [JsonProperty("rightLogicalParameterInterfaceVersion")]
        public string RightLogicalParameterInterfaceVersion { get; set; }


        /// <summary>
        /// Lazy, so the serializer is only built when a footprint is first read or written; unknown
        /// properties are ignored and keys match case-insensitively (the serializer's defaults).
        /// </summary>
        [JsonIgnore()]
        private readonly Lazy<ISerializer<DigitalInstrumentValues>> _serializer = new Lazy<ISerializer<DigitalInstrumentValues>>(() => new JsonSerializer<DigitalInstrumentValues>());

    }
}
