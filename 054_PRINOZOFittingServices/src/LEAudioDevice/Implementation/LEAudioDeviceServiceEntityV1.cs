/*
 * Holds the two device arrays that LEAudioDeviceService saves and restores, marked for protobuf,
 * YAXLib and Json.NET. The opt-in settings mean only the attributed fields are written, and the
 * protobuf numbers fix each field's identity in stored data.
 */
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.Fitting.Services.LEAudioDevice.Implementation
{
	[SerializableEntityVersion(1)]
	[ProtoContract]
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class LEAudioDeviceServiceEntityV1
	{
		[ProtoMember(1)]
		[YAXSerializableField]
		[JsonProperty]
		public BondedDevice[] BondedDevices;

		[ProtoMember(2)]
		[YAXSerializableField]
		[JsonProperty]
		public BroadcastDevice[] BroadcastDevices;
	}
}
