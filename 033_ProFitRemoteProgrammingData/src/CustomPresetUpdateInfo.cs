/*
 * A custom preset update to send to the cloud service: an identifier, left and right footprint
 * strings, and per-side firmware and logical parameter interface versions. LeftInstrumentValues
 * and RightInstrumentValues convert between DigitalInstrumentValues and the footprint strings
 * through one lazily created serializer per instance.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;

namespace ProFit.RemoteProgramming.Data
{
    [Serializable]
    public class CustomPresetUpdateInfo
    {

        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        
        [JsonProperty("leftFootprint")]
        public string LeftParameters { get; set; }

        /// <summary>
        /// Each get deserializes LeftParameters again, and null or empty text gives null. Changes
        /// to the returned object reach LeftParameters only when the object is assigned back.
        /// </summary>
        [JsonIgnore()]
        public DigitalInstrumentValues LeftInstrumentValues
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
        public DigitalInstrumentValues RightInstrumentValues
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
        
        [JsonProperty("leftFirmwareVersion")]
        public string LeftFirmwareVersion { get; set; }
        
        [JsonProperty("rightFirmwareVersion")]
        public string RightFirmwareVersion { get; set; }

        
        /// <summary>
        /// The keys here are leftLpiVersion and rightLpiVersion, not the long names
        /// CustomPresetGetInfo reads.
        /// </summary>
        [JsonProperty("leftLpiVersion")]
        public string LeftLogicalParameterInterfaceVersion { get; set; }

        [JsonProperty("rightLpiVersion")]
        public string RightLogicalParameterInterfaceVersion { get; set; }

        /// <summary>
        /// Created on first use; unknown properties are ignored and names match case-insensitively
        /// (the serializer's defaults).
        /// </summary>
        [JsonIgnore()]
        private readonly Lazy<ISerializer<DigitalInstrumentValues>> _serializer = new Lazy<ISerializer<DigitalInstrumentValues>>(() => new JsonSerializer<DigitalInstrumentValues>());
    }
}
