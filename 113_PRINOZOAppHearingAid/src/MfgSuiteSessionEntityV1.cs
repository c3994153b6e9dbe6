using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Newtonsoft.Json;
using YAXLib.Attributes;
using ProtoBuf;

namespace PRINOZO.App.HearingAid
{
  /// <summary>
  ///   This is a session serialized.  This contains a virtual hearing aid, the hearing aid configuration and a possible compatibility tag.
  /// </summary>
  [SerializableEntityVersion(1)]
  [YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.AttributedFieldsOnly)]
  [JsonObject(MemberSerialization.OptIn)]
  [ProtoContract]
  public class MfgSuiteSessionEntityV1
  {
    /// <summary>
    ///   A property that holds byte array serialized Virtual Hearing Aid.
    /// </summary>
    [YAXSerializableField]
    [JsonProperty]
    [JsonConverter(typeof(NestedJsonSerializer))]
    [YAXCustomSerializer(typeof(YaxNestedXmlSerializer))]
    public string VirtualHearingAid
    {
      // The string view exists for the XML and JSON forms; the binary form stores the raw bytes,
      // and both read and write the same field.
      get
      {
        // A null byte array gives null rather than an empty string, so an absent aid round-trips
        // as absent.
        return VirtualHearingAidBytes?.Utf8ToString();
      }
      set
      {
        VirtualHearingAidBytes = value?.GetUtf8Bytes();
      }
    }

    /// <summary>
    /// Proto member numbers are the binary format; renumbering makes previously saved sessions
    /// unreadable.
    /// </summary>
    [ProtoMember(1)]
    public byte[] VirtualHearingAidBytes;

    /// <summary>
    ///   The marketed hearing aid configuration key is required to determine which firmware profile should go with this virtual hearing aid.
    /// </summary>
    [YAXSerializableField]
    [JsonProperty]
    [ProtoMember(2)]
    public MarketedHearingAidConfigurationKey MarketedHearingAidConfigurationKey;

    /// <summary>
    /// Device identity is optional in the text forms, so sessions saved without it still load.
    /// </summary>
    [YAXSerializableField, YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [ProtoMember(3)]
    public MfgSuiteLiveDeviceIdentification MfgSuiteLiveDeviceIdentification;

    /// <summary>
    ///   A compatibility string of any compatibility restrictions in the firmware.  
    /// </summary>
    [YAXSerializableField, YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string CompatibilityData
    {
      // Like the aid property, this is only a UTF-8 view of the byte field below, which is the one
      // stored in the binary form.
      get
      {
        return CompatibilityDataBytes?.Utf8ToString();
      }
      set
      {
        CompatibilityDataBytes = value?.GetUtf8Bytes();
      }
    }

    /// <summary>
    /// Member 4 carries the compatibility data in binary; the string property itself has no proto
    /// member.
    /// </summary>
    [ProtoMember(4)]
    public byte[] CompatibilityDataBytes;
  }

}
