using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.VirtualFitting.Services.Framework.Data
{
    /// <summary>
    /// The configuration data of one service of a hearing aid, as the service data provider hands it to the service
    /// factories by service name: named values the factories read and parse.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    [ProtoContract]
    public class ServiceData
    {
        /// <summary>
        /// Gets or sets the service's named values.
        /// </summary>
        [JsonProperty]
        [ProtoMember(1)]
        public Dictionary<string, string> AdditionalData { get; set; }
    }
}
