// Stand-in for the first NOAHlink Wireless SDK's address types (Nibelung.Domain, Nibelung.CPD.Device, not served):
// a device address with its type, its type-free form and the address kinds. Only the members its callers use.
using System;

namespace Nibelung.Domain
{
    public sealed class AddressWithoutType
    {
        private readonly byte[] _bytes;

        public AddressWithoutType(byte[] bytes) => _bytes = (byte[])bytes.Clone();

        public byte[] ToByteArray() => (byte[])_bytes.Clone();
    }

    public sealed class Address
    {
        private readonly AddressWithoutType _withoutType;

        public Address(AddressWithoutType address) => _withoutType = address;

        public static explicit operator AddressWithoutType(Address address) => address._withoutType;
    }
}

namespace Nibelung.CPD.Device
{
    public enum BleAddressType
    {
        PublicAddress,
        RandomStaticAddress,
        RandomPrivateNonresolvableAddress,
        PublicIdentityAddress,
    }
}
