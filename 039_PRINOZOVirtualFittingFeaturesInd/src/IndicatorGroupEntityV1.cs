namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

using Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

/// <summary>
/// An indicator group serializable Version 1.0 representation.
/// </summary>
[YAXSerializableType(Options = YAXSerializationOptions.ThrowUponSerializingCyclingReferences)]
[JsonObject(MemberSerialization.OptIn)]
[ProtoContract]
[SerializableEntityVersion(1)]
public sealed record IndicatorGroupEntityV1
{
    /// <summary>Gets or sets the level of tone.</summary>
    /// <value>The level of tone.</value>
    [JsonProperty]
    [ProtoMember(1)]
    public int ToneLevel { get; init; }

    /// <summary>Gets or sets the level of speech.</summary>
    /// <value>The level of speech.</value>
    [JsonProperty]
    [ProtoMember(2)]
    public int SpeechLevel { get; init; }
}
