/*
 * Records one bonded LE audio device by its category, unique id and list position, and can be
 * serialized with protobuf, JSON and YAXLib. Two instances are equal when their unique id and
 * category match, whatever their list index.
 */
namespace PRINOZO.Fitting.Services.LEAudioDevice.Implementation
{
	using Newtonsoft.Json;
	using ProtoBuf;
	using YAXLib.Attributes;

	[YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.PropertiesOnly)]
	[JsonObject(MemberSerialization.OptIn)]
	[ProtoContract]
	public class BondedDevice : IBondedDevice, System.IEquatable<BondedDevice>
	{
		[ProtoMember(1)]
		[YAXSerializableField]
		[JsonProperty]
		public uint UniqueId { get; set; }
		/// <summary>
		/// This property is not marked for serialization and is set only by the constructor, so a
		/// deserialized instance has 0 here.
		/// </summary>
		public int ListIndex { get; }
		public BondedDeviceCategory DeviceCategory { get; private set; }

		[ProtoMember(2)]
		[YAXSerializableField]
		[JsonProperty]
		private string BondedDeviceCategoryForSerialization
		{
			get => DeviceCategory.ToString();
			set => DeviceCategory = new BondedDeviceCategory(value);
		}

		public BondedDevice()
		{
		}

		public BondedDevice(BondedDeviceCategory deviceCategory, uint uniqueId, int listIndex)
		{
			DeviceCategory = deviceCategory;
			UniqueId = uniqueId;
			ListIndex = listIndex;
		}

		public bool Equals(BondedDevice other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return UniqueId == other.UniqueId && DeviceCategory == other.DeviceCategory;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// This is an exact type check, so an instance of a derived type never equals a
			// BondedDevice.
			if (obj.GetType() != typeof(BondedDevice))
			{
				return false;
			}

			return Equals((BondedDevice)obj);
		}

		public override int GetHashCode()
		{
			// ListIndex is left out here because Equals ignores it, so equal instances share a
			// hash code.
			return (DeviceCategory.GetHashCode() * 397) ^ ((int)UniqueId * 397);
		}
	}
}
