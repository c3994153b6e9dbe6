// Stand-in for the NOAHlink Wireless 2 SDK (Nibelung2, a programmer driver SDK, not served): Bluetooth addresses and
// UUIDs as the programmer code uses them. Only the members its callers use.
using System;
using System.Linq;

namespace Nibelung2.Domain
{
    public enum AddressType
    {
        Public,
        Random,
        RandomStatic,
        PublicIdentity,
        RandomIdentity,
    }

    /// <summary>A six-byte Bluetooth device address, most significant byte first.</summary>
    public class AddressWithoutType : IEquatable<AddressWithoutType>
    {
        private readonly byte[] _bytes;

        public AddressWithoutType(byte[] bytes)
        {
            if (bytes == null || bytes.Length != 6)
            {
                throw new ArgumentException("A device address has six bytes.", nameof(bytes));
            }
            _bytes = (byte[])bytes.Clone();
        }

        public AddressWithoutType(string address)
            : this(address.Split(':', '-').Select(b => Convert.ToByte(b, 16)).ToArray())
        {
        }

        public byte[] ToByteArray() => (byte[])_bytes.Clone();

        public override string ToString() => AddressText;

        /// <summary>The address alone, without its type.</summary>
        public static explicit operator string(AddressWithoutType address) => address?.AddressText;

        private string AddressText => string.Join(":", _bytes.Select(b => b.ToString("X2")));

        public bool Equals(AddressWithoutType other) => other is not null && _bytes.SequenceEqual(other._bytes);

        public override bool Equals(object obj) => Equals(obj as AddressWithoutType);

        public override int GetHashCode() => BitConverter.ToInt32(_bytes, 0) ^ _bytes[4] ^ (_bytes[5] << 8);
    }

    public class Address : AddressWithoutType, IEquatable<Address>
    {
        public Address(AddressType addressType, byte[] bytes) : base(bytes)
        {
            AddressType = addressType;
        }

        public AddressType AddressType { get; }

        public bool Equals(Address other) => base.Equals(other) && other.AddressType == AddressType;

        public override bool Equals(object obj) => obj is Address other ? Equals(other) : base.Equals(obj);

        public override int GetHashCode() => base.GetHashCode() ^ (int)AddressType;

        public override string ToString() => $"{(string)(AddressWithoutType)this} ({AddressType})";
    }

    /// <summary>A UUID in the little-endian byte order the programmer uses.</summary>
    public abstract class Uuid : IEquatable<Uuid>
    {
        private readonly byte[] _bytes;

        protected Uuid(byte[] bytes, int length)
        {
            if (bytes == null || bytes.Length != length)
            {
                throw new ArgumentException($"This UUID has {length} bytes.", nameof(bytes));
            }
            _bytes = (byte[])bytes.Clone();
        }

        public bool Is128Bit => _bytes.Length == 16;

        public byte[] ToByteArray() => (byte[])_bytes.Clone();

        public bool Equals(Uuid other) => other is not null && _bytes.SequenceEqual(other._bytes);

        public override bool Equals(object obj) => Equals(obj as Uuid);

        public override int GetHashCode() => _bytes.Aggregate(17, (h, b) => h * 31 + b);

        public static bool operator ==(Uuid left, Uuid right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Uuid left, Uuid right) => !(left == right);

        public override string ToString() => BitConverter.ToString(_bytes);
    }

    public class Uuid16 : Uuid
    {
        public Uuid16(byte[] bytes) : base(bytes, 2) { }
    }

    public class Uuid32 : Uuid
    {
        public Uuid32(byte[] bytes) : base(bytes, 4) { }
    }

    public class Uuid128 : Uuid
    {
        public Uuid128(byte[] bytes) : base(bytes, 16) { }
    }
}

namespace Nibelung2.Domain.DataTypes
{
    /// <summary>One advertising data structure (AD type and its data).</summary>
    public class BaseDataType
    {
        public BaseDataType(byte dataFieldType, byte[] rawData)
        {
            DataFieldType = dataFieldType;
            RawData = rawData;
        }

        public byte DataFieldType { get; }

        public byte[] RawData { get; }
    }

    public class ManufacturerSpecificDataType : BaseDataType
    {
        public ManufacturerSpecificDataType(ushort companyIdentifierCode, byte[] rawData) : base(0xFF, rawData)
        {
            CompanyIdentifierCode = companyIdentifierCode;
        }

        public ushort CompanyIdentifierCode { get; }
    }
}
