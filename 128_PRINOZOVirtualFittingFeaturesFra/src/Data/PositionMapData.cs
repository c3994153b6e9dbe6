using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// This is the data contract for the <see cref="IPositionMap{TPosition}"/> data.  Position Maps are literally
    /// a collection of Parameters and Position map information.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    [ProtoContract]
    public class PositionMapData
    {
        /// <summary>
        /// Gets or sets an enumeration of all constituent parameter values. There must be the same number
        /// of values in each PositionMapDataValue for each PositionMapDataParameter.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public List<PositionMapDataValue> Values { get; set; }

        /// <summary>
        /// Gets or sets an enumeration of all position map parameters that go with the value.  There must be the same number
        /// of values in each PositionMapDataValue for each PositionMapDataParameter.
        /// </summary>
        [JsonProperty]
        [ProtoMember(2)]
        public List<PositionMapDataParameter> ParameterDefinitions { get; set; }
    }
}
