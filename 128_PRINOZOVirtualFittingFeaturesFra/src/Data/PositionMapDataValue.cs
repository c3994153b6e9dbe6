using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// This object represents a single value of a Position Map, which is the enumeration of PositionMapParameters, and
    /// a single position.  Think of this object as a row in a spreadsheet of which the columns are either
    /// the PositionMapDataParameters or the Position string.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    [ProtoContract]
    public class PositionMapDataValue
    {
        /// <summary>
        /// Gets or sets the position identifier to use for this individual position map value.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public string Position { get; set; }

        /// <summary>
        /// Gets or sets this value's LocArb string key to use as the label for Position.
        /// </summary>
        [JsonProperty]
        [ProtoMember(2)]
        public string LabelStringKey { get; set; }

        /// <summary>
        /// Gets or sets the list of values that each go with <see cref="PositionMapDataParameter"/> objects
        /// that will attempt to set the particular parameter for this position.
        /// </summary>
        [JsonProperty]
        [ProtoMember(3)]
        public List<string> ParameterValues { get; set; }
    }
}
