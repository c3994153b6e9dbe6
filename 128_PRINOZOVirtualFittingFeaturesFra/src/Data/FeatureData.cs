using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// This object is a container of information per-channel and Position Map information per Adjustment for a single instance
    /// of a particular Feature.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    [ProtoContract]
    public class FeatureData
    {
        /// <summary>
        /// Gets or sets a Dictionary containing every Adjustment data object for each Adjustment in the particular Feature.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public Dictionary<string, AdjustmentData>? AdjustmentDataDictionary { get; set; }

        /// <summary>
        /// Gets or sets a Dictionary of config capabilities for this particular Feature instance.
        /// </summary>
        [JsonProperty]
        [ProtoMember(2)]
        public Dictionary<string, string>? Capabilities { get; set; }
    }
}
