/*
 * Records one broadcast device from a list: its identifier, list position, unique id, and vendor,
 * product and version numbers, serializable with protobuf, JSON and YAXLib. Unlike BondedDevice,
 * every one of these values, including the list index, takes part in equality and hashing.
 */
namespace PRINOZO.Fitting.Services.LEAudioDevice.Implementation
{
	using Newtonsoft.Json;
	using ProtoBuf;
	using YAXLib.Attributes;

	[YAXSerializableType(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.PropertiesOnly)]
	[JsonObject(MemberSerialization.OptIn)]
	[ProtoContract]
	public class BroadcastDevice : IBroadcastDevice, System.IEquatable<BroadcastDevice>
	{
		/// <summary>
		/// Protobuf member numbers 1 to 6 identify the fields in stored data, so changing them
		/// breaks reading data that was written earlier.
		/// </summary>
		[ProtoMember(1)]
		[YAXSerializableField]
		[JsonProperty]
		public int BroadcastListIndex { get; set; }

		[ProtoMember(2)]
		[YAXSerializableField]
		[JsonProperty]
		public uint UniqueId { get; set; }

		public BroadcastDeviceIdentifier DeviceIdentifier { get; private set; }

		[ProtoMember(3)]
		[YAXSerializableField]
		[JsonProperty]
		private string DeviceIdentifierForSerialization
		{
			get => DeviceIdentifier.ToString();
			set => DeviceIdentifier = new BroadcastDeviceIdentifier(value);
		}

		[ProtoMember(4)]
		[YAXSerializableField]
		[JsonProperty]
		public int VendorId { get; set; }

		[ProtoMember(5)]
		[YAXSerializableField]
		[JsonProperty]
		public int ProductId { get; set; }

		[ProtoMember(6)]
		[YAXSerializableField]
		[JsonProperty]
		public int ProductVersion { get; set; }

		public BroadcastDevice()
		{
		}

		public BroadcastDevice(BroadcastDeviceIdentifier deviceIdentifier, int index, uint uniqueId, int vendorId, int productId, int productVersion)
		{
			DeviceIdentifier = deviceIdentifier;
			BroadcastListIndex = index;
			UniqueId = uniqueId;
			VendorId = vendorId;
			ProductId = productId;
			ProductVersion = productVersion;
		}

		public bool Equals(BroadcastDevice other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return
				DeviceIdentifier == other.DeviceIdentifier &&
				BroadcastListIndex == other.BroadcastListIndex &&
				VendorId == other.VendorId &&
				ProductId == other.ProductId &&
				ProductVersion == other.ProductVersion &&
				UniqueId == other.UniqueId;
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

			if (obj.GetType() != typeof(BroadcastDevice))
			{
				return false;
			}

			return Equals((BroadcastDevice)obj);
		}

		public override int GetHashCode()
		{
			// Each value is multiplied by 397 before all of them are XORed, because * binds
			// tighter than ^. For example, a list index of 1 contributes 397.
			return DeviceIdentifier.GetHashCode() * 397 ^ BroadcastListIndex * 397 ^ VendorId * 397 ^ ProductId * 397 ^ ProductVersion * 397 ^ (int)UniqueId * 397;
		}
	}
}
