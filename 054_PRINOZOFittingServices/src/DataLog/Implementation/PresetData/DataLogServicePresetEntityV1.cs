/*
 * Carries the stored state of one data-log preset, the simulated-data flag and the instrument
 * parameter values, with attributes that let XML, JSON and protobuf serializers handle it.
 */
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;
using PRINOZO.Common.ComponentFramework.Data.Serialization;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
  [SerializableEntityVersion(1)]
  [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicProperties)]
  [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
  [ProtoContract]
  public class DataLogServicePresetEntityV1
  {
    #region Properties

    /// <summary>
    /// Protobuf field numbers 1 and 2 identify these members in stored data, so they must stay
    /// fixed.
    /// </summary>
    [ProtoMember(1)]
    public bool IsDataSimulated { get; set; }

    [ProtoMember(2)]
    [JsonConverter(typeof(InstrumentValuesJsonConverter<DigitalInstrumentValues>))]
    public DigitalInstrumentValues ParameterValues { get; set; }

    #endregion
  }
}
