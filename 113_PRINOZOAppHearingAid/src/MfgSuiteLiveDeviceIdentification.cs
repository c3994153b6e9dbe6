/*
 * Holds three optional strings that identify one live device, marked so that only attributed
 * fields are written by YAXLib XML, Json.NET and protobuf-net; null values are left out of JSON
 * and missing XML elements are ignored on read.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using YAXLib.Attributes;
using ProtoBuf;

namespace PRINOZO.App.HearingAid
{
  /// <summary>
  ///   Identifying information for identification of a specific live device.
  /// </summary>
  [YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.AttributedFieldsOnly)]
  [JsonObject(MemberSerialization.OptIn)]
  [ProtoContract]
  public class MfgSuiteLiveDeviceIdentification
  {
    /// <summary>
    /// Protobuf reads these fields by tag numbers 1 to 3, so changing a number breaks reading data
    /// already written.
    /// </summary>
    [YAXSerializableField, YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [ProtoMember(1)]
    public string UniqueDeviceId;

    /// <summary>
    /// Tag 2.
    /// </summary>
    [YAXSerializableField, YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [ProtoMember(2)]
    public string SerialNumber;

    /// <summary>
    /// Tag 3.
    /// </summary>
    [YAXSerializableField, YAXErrorIfMissed(YAXLib.Enums.YAXExceptionTypes.Ignore), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [ProtoMember(3)]
    public string FlexCircuitCode;

  }

}
