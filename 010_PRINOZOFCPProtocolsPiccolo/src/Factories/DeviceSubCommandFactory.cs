/*
 * Builds the byte payloads of device-level sub-commands and supplies the value types and enum
 * helpers used around them. A concrete factory supplies CommandType and CommandCode.
 * GetSubCommandBytes puts those two bytes in front of any data and logs the result, and
 * CreateSubCommand wraps that in a programming-service PiccoloCommand. The extension classes
 * reduce a device command type to its low-nibble subsystem id and turn an event group id plus a
 * raw value into typed event-code enums. The structs are keys and data records with ordinal
 * comparison. For each of them, equality means a comparison result of zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories
{
	/// <summary>
	/// Base for factories that build sub-commands; a derived type chooses the two header bytes
	/// through CommandType and CommandCode.
	/// </summary>
	public abstract class DeviceSubCommandFactory : IHasCommandCode, IHasCapabilityBit
	{
		public abstract Byte CommandCode { get; }
		public abstract Int32 CapabilityBitIndex { get; }

		[NeedsDependency]
		private readonly ICategorizedLogger _logger = null!;

		/// <summary>
		/// Its byte value becomes the first byte of every sub-command this factory produces, ahead
		/// of CommandCode.
		/// </summary>
		protected abstract DeviceCommandType CommandType { get; }

		#region Base class Constructors

		public DeviceSubCommandFactory(ICategorizedLogger categorizedLogger = null)
		{
			_logger = categorizedLogger;
		}

		#endregion

		/// <summary>
		/// The command's payload is the sub-command built by GetSubCommandBytes(subCommandData),
		/// tagged with the programming service type; isProgrammingLockRequired is passed through
		/// unchanged.
		/// </summary>
		protected IPiccoloCommand CreateSubCommand(IList<Byte> subCommandData, Boolean isProgrammingLockRequired, Boolean isAcknowledgmentExpected = true)
		{
			return new PiccoloCommand(PiccoloServiceType.Programming, GetSubCommandBytes(subCommandData), isProgrammingLockRequired);
		}

		/// <summary>
		/// Constructs the data for the subcommand, and NOT for the enclosing device level command.
		/// </summary>
		public IReadOnlyList<Byte> GetSubCommandBytes()
		{
			// Header-only form: exactly two bytes, CommandType then CommandCode, for sub-commands
			// that carry no data.
			Byte[] commandBytes = { (Byte)CommandType, CommandCode };
			LogCommandData(commandBytes);
			return commandBytes;
		}

		protected IReadOnlyList<Byte> GetSubCommandBytes(IList<Byte> subCommandData)
		{
			// Capacity is the two header bytes plus the data, so the list never has to grow.
			// Example: CommandType 0x05, CommandCode 0x12 and data {0xA0, 0xB1} give {0x05, 0x12,
			// 0xA0, 0xB1}.
			List<Byte> commandBytes = new List<Byte>(2 + subCommandData.Count) {(Byte)CommandType, CommandCode};
			commandBytes.AddRange(subCommandData);
			
			LogCommandData(commandBytes);
			return commandBytes;
		}

		private void LogCommandData(IList<Byte> commandBytes)
		{
			// The message is handed over as a delegate, and GetType().Name names the concrete
			// derived factory rather than this base class.
			_logger.Debug(() => FormattableString.Invariant($"{GetType().Name} creating {CommandType} sub-command: {commandBytes.ToHexString()}."));
		}
	}
	
	public static class DeviceCommandTypeExtensions
	{
		/// <summary>
		/// Keeps only the low four bits of the enum's byte value, so an enum value of 0x35 yields
		/// subsystem id 0x05. Unknown is rejected first with InvalidOperationException instead of
		/// producing a number.
		/// </summary>
		public static Byte GetSubsytemId(this DeviceCommandType deviceCommandType)
		{
			if (deviceCommandType == DeviceCommandType.Unknown)
				{ throw new InvalidOperationException(FormattableString.Invariant($"{nameof(DeviceCommandType.Unknown)} is not a valid {nameof(DeviceCommandType)}. Specify a valid {nameof(DeviceCommandType)}.")); }
			return (Byte)((Byte)deviceCommandType & 0x0F);
		}
	}
	
	public static class PiccoloEventGroupIdExtensions
	{
		/// <summary>
		/// Expands a 32-bit event bitmap into one event-code enum per set bit, typed as the given
		/// group's own event enum. Groups without a case here return null rather than an empty
		/// array. A Byte argument binds to the single-code overload below instead, so a bitmap must
		/// be passed as UInt32.
		/// </summary>
		public static Enum[]? GetEventCodeBitmapEnumForGroupIdAndValue(this PiccoloEventGroupId groupId, UInt32 value)
		{
			switch (groupId)
			{
				case PiccoloEventGroupId.Device:
					return BitmapToEventCodeEnum<DeviceEventCode>(value);

				case PiccoloEventGroupId.AFS:
					return BitmapToEventCodeEnum<AfsEventCode>(value);

				case PiccoloEventGroupId.LPI:
					return BitmapToEventCodeEnum<LpiEventCode>(value);

				case PiccoloEventGroupId.System:
					return BitmapToEventCodeEnum<SystemEventCode>(value);

				case PiccoloEventGroupId.Audio:
					return BitmapToEventCodeEnum<AudioGroupEventCode>(value);

				case PiccoloEventGroupId.UserInterface:
					return BitmapToEventCodeEnum<UserInterfaceGroupEventCode>(value);

				case PiccoloEventGroupId.RF:
					return BitmapToEventCodeEnum<RfGroupEventCode>(value);

				case PiccoloEventGroupId.NFMI:
					return BitmapToEventCodeEnum<NfmiGroupEventCode>(value);

				case PiccoloEventGroupId.IMU:
					return BitmapToEventCodeEnum<ImuGroupEventCode>(value);

				case PiccoloEventGroupId.Receiver:
					return BitmapToEventCodeEnum<ReceiverGroupEventCode>(value);

				case PiccoloEventGroupId.EmergencyManagement:
					return BitmapToEventCodeEnum<EmergencyManagementGroupEventCode>(value);

				case PiccoloEventGroupId.ENS:
					return BitmapToEventCodeEnum<EnsGroupEventCode>(value);

				case PiccoloEventGroupId.Multimodal:
					return BitmapToEventCodeEnum<MultimodalGroupEventCode>(value);

				default:
					return null;
			}
		}

		/// <summary>
		/// Maps one event code, not a bitmap, to the group's event enum by a plain cast, so the
		/// result can hold a number that has no named member; unmatched groups return null.
		/// </summary>
		public static Enum? GetEventCodeBitmapEnumForGroupIdAndValue(this PiccoloEventGroupId groupId, Byte value)
		{
			switch (groupId)
			{
				case PiccoloEventGroupId.Device:
					return (DeviceEventCode)value;

				case PiccoloEventGroupId.AFS:
					return (AfsEventCode)value;

				case PiccoloEventGroupId.LPI:
					return (LpiEventCode)value;

				case PiccoloEventGroupId.System:
					return (SystemEventCode)value;

				case PiccoloEventGroupId.Audio:
					return (AudioGroupEventCode)value;

				case PiccoloEventGroupId.UserInterface:
					return (UserInterfaceGroupEventCode)value;

				case PiccoloEventGroupId.RF:
					return (RfGroupEventCode)value;

				case PiccoloEventGroupId.NFMI:
					return (NfmiGroupEventCode)value;

				case PiccoloEventGroupId.IMU:
					return (ImuGroupEventCode)value;

				case PiccoloEventGroupId.Receiver:
					return (ReceiverGroupEventCode)value;

				case PiccoloEventGroupId.EmergencyManagement:
					return (EmergencyManagementGroupEventCode)value;

				case PiccoloEventGroupId.ENS:
					return (EnsGroupEventCode)value;

				case PiccoloEventGroupId.Multimodal:
					return (MultimodalGroupEventCode)value;

				default:
					return null;
			}
		}

		#region Private methods

		/// <summary>
		/// Converts a bitmap into an array of <see cref="Enum"/> values, one for each set bit.
		/// </summary>
		private static Enum[] BitmapToEventCodeEnum<T>(UInt32 value) where T : Enum
		{
			// Walks the bits from the least significant up. Each pass tests bit 0, records the
			// current bit index if that bit is set, then shifts right, and the loop stops once no
			// set bits remain. Example: value 10 (binary 1010) records index 1 on the second pass
			// and index 3 on the fourth, giving [1, 3]. Value 0 gives an empty array.
			List<T> events = new List<T>();

			Byte index = 0;

			while (value != 0)
			{
				// A set bit adds an enum whose numeric value is the bit position; the value goes
				// through object because a Byte cannot be cast to a generic T directly.
				if (value % 2 == 1)
					{ events.Add((T)(Object)index); }

				index++;

				value >>= 1;
			}

			// Each T is boxed as Enum, so callers get the same array type whatever the group.
			return events.Select(x => (Enum)x).ToArray();
		}

		#endregion
	}
	
	/// <summary>
	/// Associates a group index with an ordered list of element ranges and their bytes; ordering
	/// and equality are both defined by CompareTo.
	/// </summary>
	public struct GroupMultiElementParameterData : IEquatable<GroupMultiElementParameterData>, IComparable<GroupMultiElementParameterData>
	{
		public Int32 GroupIndex { get; }
		public IReadOnlyList<KeyValuePair<ParameterElements, Byte[]>> ParameterData { get; }

		public GroupMultiElementParameterData(Int32 groupIndex, IReadOnlyList<KeyValuePair<ParameterElements, Byte[]>> parameterData)
		{
			this = default(GroupMultiElementParameterData);
			GroupIndex = groupIndex;
			ParameterData = parameterData;
		}

		/// <summary>
		/// Orders by GroupIndex first. A null list then sorts before any non-null list, and a
		/// shorter list sorts before a longer one. Lists of equal length are compared pair by pair,
		/// by element key and then by the value bytes through the Compare extension, stopping at
		/// the first difference. Example: with equal groups, a list of 2 entries sorts before a
		/// list of 3, whatever the contents.
		/// </summary>
		public Int32 CompareTo(GroupMultiElementParameterData other)
		{
			Int32 compareResult = GroupIndex.CompareTo(other.GroupIndex);

			if (compareResult != 0)
				{ return compareResult; }

			if (ParameterData == null)
			{
				if (other.ParameterData == null)
					{ return 0; }
				else
					{ return -1; }
			}
			else if (other.ParameterData == null)
				{ return 1; }

			compareResult = ParameterData.Count.CompareTo(other.ParameterData.Count);

			if (compareResult != 0)
				{ return compareResult; }

			for (int i = 0; i < ParameterData.Count; i++)
			{
				KeyValuePair<ParameterElements, Byte[]> leftData = ParameterData[i];
				KeyValuePair<ParameterElements, Byte[]> rightData = other.ParameterData[i];

				compareResult = leftData.Key.CompareTo(rightData.Key);

				if (compareResult != 0)
					{ return compareResult; }

				compareResult = leftData.Value.Compare(rightData.Value);

				if (compareResult != 0)
					{ return compareResult; }
			}

			// Reached only when every pair matched, so the value here is zero.
			return compareResult;
		}

		public Boolean Equals(GroupMultiElementParameterData other)
		{
			// Equality means a comparison of zero, so two instances holding different list objects
			// are equal when every entry compares as zero.
			return CompareTo(other) == 0;
		}

		public static Boolean operator ==(GroupMultiElementParameterData left, GroupMultiElementParameterData right)
		{
			return left.Equals(right);
		}

		public static Boolean operator !=(GroupMultiElementParameterData left, GroupMultiElementParameterData right)
		{
			return !left.Equals(right);
		}

		public override Boolean Equals(Object? obj)
		{
			if (!(obj is GroupMultiElementParameterData))
				{ return false; }
			return Equals((GroupMultiElementParameterData) obj);
		}

		public override Int32 GetHashCode()
		{
			unchecked
			{
				// Multiplies by 397 and xors in GroupIndex, then each key and value in list order;
				// unchecked lets the products wrap instead of throwing. A null list adds nothing
				// beyond the group index.
				var hashCode = 1047723635;
				hashCode = (hashCode * 397) ^ GroupIndex.GetHashCode();

				if (ParameterData != null)
				{
					for (int i = 0; i < ParameterData.Count; i++)
					{
						hashCode = (hashCode * 397) ^ ParameterData[i].Key.GetHashCode();
						hashCode = (hashCode * 397) ^ EnumerableExtensions.GetHashCode(ParameterData[i].Value);
					}
				}

				return hashCode;
			}
		}
	}
	
	/// <summary>
	/// Identifies elements by parameter index, starting element index and element count, and
	/// compares them lexicographically over those three fields in that order.
	/// </summary>
	public struct ParameterElements : IEquatable<ParameterElements>, IComparable<ParameterElements>
	{
		/// <summary>
		/// Holds the hash, computed on first request. Because Lazy is a reference type, every copy
		/// of the struct shares the same instance.
		/// </summary>
		private readonly Lazy<Int32> _hashCode;

		public Int32 ParameterIndex { get; }
		public Int32 ElementIndex { get; }
		public Int32 ElementCount { get; }
		
		public ParameterElements(Int32 parameterIndex, Int32 elementIndex, Int32 elementCount)
		{
			this = default(ParameterElements);
			ElementCount = elementCount;
			ElementIndex = elementIndex;
			ParameterIndex = parameterIndex;

			// Created after the three properties are set, because a delegate to a struct instance
			// method captures a boxed copy of the struct as it is at this moment. The earlier this
			// = default lets this be used before _hashCode itself is assigned.
			_hashCode = new Lazy<Int32>(CalculateHashCode);
		}

		/// <summary>
		/// Example: (2, 0, 4) sorts before (2, 1, 1), because ElementIndex decides before
		/// ElementCount is looked at.
		/// </summary>
		public Int32 CompareTo(ParameterElements other)
		{
			Int32 compareResult = ParameterIndex.CompareTo(other.ParameterIndex);

			if (compareResult != 0)
				{ return compareResult; }

			compareResult = ElementIndex.CompareTo(other.ElementIndex);

			if (compareResult != 0)
				{ return compareResult; }

			return ElementCount.CompareTo(other.ElementCount);
		}

		public Boolean Equals(ParameterElements other)
		{
			return CompareTo(other) == 0;
		}

		public static Boolean operator ==(ParameterElements left, ParameterElements right)
		{
			return left.Equals(right);
		}

		public static Boolean operator !=(ParameterElements left, ParameterElements right)
		{
			return !left.Equals(right);
		}

		public override Boolean Equals(Object? obj)
		{
			if (!(obj is ParameterElements))
				{ return false; }
			return Equals((ParameterElements) obj);
		}

		public override Int32 GetHashCode()
		{
			return _hashCode.Value;
		}

		private Int32 CalculateHashCode()
		{
			unchecked
			{
				var hashCode = 1073676287;
				hashCode = (hashCode * 397) ^ ParameterIndex.GetHashCode();
				hashCode = (hashCode * 397) ^ ElementIndex.GetHashCode();
				hashCode = (hashCode * 397) ^ ElementCount.GetHashCode();
				return hashCode;
			}
		}
	}
	
	/// <summary>
	/// Key counterpart of GroupMultiElementParameterData: a group index plus the element ranges
	/// without their bytes. Ordering compares GroupIndex first, then defers to the Compare
	/// extension over the ParameterElements list.
	/// </summary>
	public struct GroupMultiElementParameterKeys : IEquatable<GroupMultiElementParameterKeys>, IComparable<GroupMultiElementParameterKeys>
	{
		public Int32 GroupIndex { get; }
		public IReadOnlyList<ParameterElements> Parameters { get; }

		public GroupMultiElementParameterKeys(Int32 groupIndex, IReadOnlyList<ParameterElements> parameters)
		{
			this = default(GroupMultiElementParameterKeys);
			GroupIndex = groupIndex;
			Parameters = parameters;
		}

		public Int32 CompareTo(GroupMultiElementParameterKeys other)
		{
			Int32 compareResult = GroupIndex.CompareTo(other.GroupIndex);

			if (compareResult != 0)
				{ return compareResult; }

			return Parameters.Compare(other.Parameters);
		}

		public Boolean Equals(GroupMultiElementParameterKeys other)
		{
			return CompareTo(other) == 0;
		}

		public static Boolean operator ==(GroupMultiElementParameterKeys left, GroupMultiElementParameterKeys right)
		{
			return left.Equals(right);
		}

		public static Boolean operator !=(GroupMultiElementParameterKeys left, GroupMultiElementParameterKeys right)
		{
			return !left.Equals(right);
		}

		public override Boolean Equals(Object? obj)
		{
			if (!(obj is GroupMultiElementParameterKeys))
				{ return false; }
			return Equals((GroupMultiElementParameterKeys) obj);
		}

		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hashCode = 1073676287;
				hashCode = (hashCode * 397) ^ GroupIndex.GetHashCode();
				hashCode = (hashCode * 397) ^ EnumerableExtensions.GetHashCode(Parameters);
				return hashCode;
			}
		}
	}
	
	/// <summary>
	/// Three-integer key ordered by GroupIndex, ParameterIndex and then ParameterCount. For
	/// example, (1, 5, 2) sorts before (1, 5, 3) and equals only another (1, 5, 2).
	/// </summary>
	public struct GroupParameterKeys : IEquatable<GroupParameterKeys>, IComparable<GroupParameterKeys>
	{
		public Int32 GroupIndex { get; }
		public Int32 ParameterIndex { get; }
		public Int32 ParameterCount { get; }

		public GroupParameterKeys(Int32 groupIndex, Int32 parameterIndex, Int32 parameterCount)
		{
			this = default(GroupParameterKeys);
			GroupIndex = groupIndex;
			ParameterIndex = parameterIndex;
			ParameterCount = parameterCount;
		}

		public Int32 CompareTo(GroupParameterKeys other)
		{
			Int32 compareResult = GroupIndex.CompareTo(other.GroupIndex);

			if (compareResult != 0)
				{ return compareResult; }

			compareResult = ParameterIndex.CompareTo(other.ParameterIndex);

			if (compareResult != 0)
				{ return compareResult; }

			return ParameterCount.CompareTo(other.ParameterCount);
		}

		public Boolean Equals(GroupParameterKeys other)
		{
			return CompareTo(other) == 0;
		}

		public static Boolean operator ==(GroupParameterKeys left, GroupParameterKeys right)
		{
			return left.Equals(right);
		}

		public static Boolean operator !=(GroupParameterKeys left, GroupParameterKeys right)
		{
			return !left.Equals(right);
		}

		public override Boolean Equals(Object? obj)
		{
			if (!(obj is GroupParameterKeys))
				{ return false; }
			return Equals((GroupParameterKeys) obj);
		}

		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hashCode = 1073676287;
				hashCode = (hashCode * 397) ^ GroupIndex.GetHashCode();
				hashCode = (hashCode * 397) ^ ParameterIndex.GetHashCode();
				hashCode = (hashCode * 397) ^ ParameterCount.GetHashCode();
				return hashCode;
			}
		}
	}
	
	/// <summary>
	/// Uses the same ordering, equality and hashing scheme as GroupMultiElementParameterData, but
	/// with SparseParameterElements keys and a different hash seed.
	/// </summary>
	public struct GroupSparseMultiElementParameterData : IEquatable<GroupSparseMultiElementParameterData>, IComparable<GroupSparseMultiElementParameterData>
	{
		public Int32 GroupIndex { get; }
		public IReadOnlyList<KeyValuePair<SparseParameterElements, Byte[]>> ParameterData { get; }

		public GroupSparseMultiElementParameterData(Int32 groupIndex, IReadOnlyList<KeyValuePair<SparseParameterElements, Byte[]>> parameterData)
		{
			GroupIndex = groupIndex;
			ParameterData = parameterData;
		}

		public Int32 CompareTo(GroupSparseMultiElementParameterData other)
		{
			Int32 compareResult = GroupIndex.CompareTo(other.GroupIndex);

			if (compareResult != 0)
				{ return compareResult; }

			// A null list sorts before any non-null list, and two null lists compare equal.
			if (ParameterData == null)
			{
				if (other.ParameterData == null)
					{ return 0; }
				else
					{ return -1; }
			}
			else if (other.ParameterData == null)
				{ return 1; }

			compareResult = ParameterData.Count.CompareTo(other.ParameterData.Count);

			if (compareResult != 0)
				{ return compareResult; }

			for (int i = 0; i < ParameterData.Count; i++)
			{
				KeyValuePair<SparseParameterElements, Byte[]> leftData = ParameterData[i];
				KeyValuePair<SparseParameterElements, Byte[]> rightData = other.ParameterData[i];

				compareResult = leftData.Key.CompareTo(rightData.Key);

				if (compareResult != 0)
					{ return compareResult; }

				compareResult = leftData.Value.Compare(rightData.Value);

				if (compareResult != 0)
					{ return compareResult; }
			}

			return compareResult;
		}

		public Boolean Equals(GroupSparseMultiElementParameterData other)
		{
			return CompareTo(other) == 0;
		}

		public static Boolean operator ==(GroupSparseMultiElementParameterData left, GroupSparseMultiElementParameterData right)
		{
			return left.Equals(right);
		}

		public static Boolean operator !=(GroupSparseMultiElementParameterData left, GroupSparseMultiElementParameterData right)
		{
			return !left.Equals(right);
		}

		public override Boolean Equals(Object? obj)
		{
			if (!(obj is GroupSparseMultiElementParameterData))
				{ return false; }
			return Equals((GroupSparseMultiElementParameterData) obj);
		}

		public override Int32 GetHashCode()
		{
			unchecked
			{
				var hashCode = 1073676287;
				hashCode = (hashCode * 397) ^ GroupIndex.GetHashCode();

				if (ParameterData != null)
				{
					for (int i = 0; i < ParameterData.Count; i++)
					{
						hashCode = (hashCode * 397) ^ ParameterData[i].Key.GetHashCode();
						hashCode = (hashCode * 397) ^ EnumerableExtensions.GetHashCode(ParameterData[i].Value);
					}
				}

				return hashCode;
			}
		}
	}
}
