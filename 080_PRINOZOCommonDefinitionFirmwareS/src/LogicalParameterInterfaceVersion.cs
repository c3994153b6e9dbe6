/*
 * Represents a five-part version that every serializer carries as one dotted string. String is the
 * only serialized member: its getter formats the five numeric parts, and its setter parses them,
 * while JSON and XML ignore the parts themselves. Parsing, formatting, the Int64 packing and
 * comparison all use the five ints in the fixed order DeviceClass, Family, Major, Minor,
 * Identifier. Equality and all operators go through CompareTo, and the hash comes from AsInt64.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using YAXLib.Attributes;
using YAXLib.Enums;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace PRINOZO.Common.Definition.FirmwareStructures
{
    /// <summary>
    /// Five-part logical parameter interface version "DeviceClass.Family.Major.Minor.Identifier",
    /// carried by every serializer as that single dotted string, like FirmwareConfigurationVersion.
    /// </summary>
    [ProtoContract]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class LogicalParameterInterfaceVersion : ILogicalParameterInterfaceVersion, IComparable<LogicalParameterInterfaceVersion>
    {
        public LogicalParameterInterfaceVersion(int deviceClass, int family, int major, int minor, int identifier)
        {
            DeviceClass = deviceClass;
            Family = family;
            Major = major;
            Minor = minor;
            Identifier = identifier;
        }

        /// <summary>
        /// Parses "DeviceClass.Family.Major.Minor.Identifier"; a name such as "0.1.2.2.0.json" is
        /// read from its first five numbers.
        /// </summary>
        public LogicalParameterInterfaceVersion(string version)
        {
            // This goes through the String setter, so a bad string throws from Parse here, just as
            // it does during deserialization.
            String = version;
        }

        /// <summary>
        /// An error-level Obsolete attribute stops source code from calling this constructor.
        /// Creation by reflection is not blocked, and it leaves every part at zero until String is
        /// set.
        /// </summary>
        [Obsolete("Use the LogicalParameterInterfaceVersion constructor that takes initial values.", true)]
        public LogicalParameterInterfaceVersion()
        {
        }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int DeviceClass { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int Family { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int Major { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int Minor { get; private set; }

        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public int Identifier { get; private set; }

        [ProtoMember(1)]
        [JsonProperty]
        [System.Xml.Serialization.XmlAttribute]
        [YAXSerializableField]
        [YAXAttributeForClass]
        public string String
        {
            // The text is always five invariant-culture numbers joined by dots, whatever string
            // was set.
            get => ToString();
            set
            {
                // Parse builds a separate instance first and the parts are then copied over, so
                // this object stays unchanged if the string throws.
                var version = Parse(value);
                DeviceClass = version.DeviceClass;
                Family = version.Family;
                Major = version.Major;
                Minor = version.Minor;
                Identifier = version.Identifier;
            }
        }

        public static LogicalParameterInterfaceVersion Parse(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var parts = value.Split('.');
            // NumberStyles.None admits digits only, so signs, spaces, empty parts and values above
            // int.MaxValue all fail here. Parts after the fifth are not checked.
            if (parts.Length < 5 || !parts.Take(5).All(p => int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
            {
                throw new ArgumentException(FormattableString.Invariant(
                    $"Incorrect LogicalParameterInterfaceVersion format {value}. Use numeric values in the format \"DeviceClass.Family.Major.Minor.Identifier\"."), nameof(value));
            }

            // int.Parse cannot fail here, because each of these five parts already passed the
            // stricter check above.
            var numbers = parts.Take(5).Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new LogicalParameterInterfaceVersion(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4]);
        }

        /// <summary>
        /// Each part gets a fixed decimal slot (as FirmwareConfigurationVersion.AsInt64 does), so the
        /// numbers sort the same way as the versions.
        /// </summary>
        public long AsInt64()
        {
            // The slots give Identifier room below 100,000, Minor and Major below 10,000 and
            // Family below 1,000; a larger part spills into the next slot and breaks the ordering.
            // Example: 0.1.2.2.0 packs to 10,000,000,000,000 + 2,000,000,000 + 200,000 =
            // 10,002,000,200,000.
            return (long)DeviceClass * 10_000_000_000_000_000 +
                   (long)Family * 10_000_000_000_000 +
                   (long)Major * 1_000_000_000 +
                   (long)Minor * 100_000 +
                   Identifier;
        }

        public static LogicalParameterInterfaceVersion FromInt64(long value)
        {
            // Division shifts a slot down and modulo cuts off the higher slots. Example:
            // 10,002,000,200,000 gives 0, 1, 10,002 % 10,000 = 2, 100,020,002 % 10,000 = 2 and 0,
            // so 0.1.2.2.0.
            return new LogicalParameterInterfaceVersion(
                (int)(value / 10_000_000_000_000_000),
                (int)(value / 10_000_000_000_000 % 1_000),
                (int)(value / 1_000_000_000 % 10_000),
                (int)(value / 100_000 % 10_000),
                (int)(value % 100_000));
        }

        /// <summary>
        /// Null sorts below every instance. Parts are compared from DeviceClass down and the first
        /// difference decides; for example, 0.1.3.0.0 is greater than 0.1.2.9.9 because Major
        /// decides.
        /// </summary>
        public int CompareTo(ILogicalParameterInterfaceVersion other)
        {
            if (other is null)
            {
                return 1;
            }

            var result = DeviceClass.CompareTo(other.DeviceClass);
            if (result == 0)
            {
                result = Family.CompareTo(other.Family);
            }

            if (result == 0)
            {
                result = Major.CompareTo(other.Major);
            }

            if (result == 0)
            {
                result = Minor.CompareTo(other.Minor);
            }

            return result != 0 ? result : Identifier.CompareTo(other.Identifier);
        }

        public int CompareTo(LogicalParameterInterfaceVersion other) => CompareTo((ILogicalParameterInterfaceVersion)other);

        /// <summary>
        /// Equal when all five parts match, and this also holds against other
        /// ILogicalParameterInterfaceVersion implementations.
        /// </summary>
        public bool Equals(ILogicalParameterInterfaceVersion other) => other is not null && CompareTo(other) == 0;

        public override bool Equals(object obj) => Equals(obj as ILogicalParameterInterfaceVersion);

        /// <summary>
        /// Equal versions pack to equal Int64 values, so the hash agrees with Equals.
        /// </summary>
        public override int GetHashCode() => AsInt64().GetHashCode();

        public override string ToString() => FormattableString.Invariant($"{DeviceClass}.{Family}.{Major}.{Minor}.{Identifier}");

        /// <summary>
        /// Two nulls are equal; a null on one side only is not equal.
        /// </summary>
        public static bool operator ==(LogicalParameterInterfaceVersion left, LogicalParameterInterfaceVersion right) =>
            left is null ? right is null : left.Equals(right);

        public static bool operator !=(LogicalParameterInterfaceVersion left, LogicalParameterInterfaceVersion right) => !(left == right);

        /// <summary>
        /// A null left operand throws NullReferenceException, while a null right operand counts as
        /// smaller, so left &gt; null is true.
        /// </summary>
        public static bool operator <(LogicalParameterInterfaceVersion left, LogicalParameterInterfaceVersion right) => left.CompareTo(right) < 0;

        public static bool operator >(LogicalParameterInterfaceVersion left, LogicalParameterInterfaceVersion right) => left.CompareTo(right) > 0;

        public static bool operator <=(LogicalParameterInterfaceVersion left, LogicalParameterInterfaceVersion right) => left.CompareTo(right) <= 0;

        public static bool operator >=(LogicalParameterInterfaceVersion left, LogicalParameterInterfaceVersion right) => left.CompareTo(right) >= 0;
    }
}
