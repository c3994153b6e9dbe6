/*
 * Models one BLE BIS record as ten byte-array fields. The constructor fills them with fixed flag
 * bytes and random identifiers, names and codes. GetBytes writes the fields in declaration order
 * and then one trailing zero byte. With the default sizes that is 1+1+6+4+16+32+2+2+2+1 = 67 bytes
 * plus the final byte, giving 68, which equals BleBisIndividualRecordLength. Equality and hashing
 * compare field contents through ByteArrayEqualityComparer, and ToString labels the record with
 * the vendor and product found in the BleBisRecordConstants maps, or Unknown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ProFit.Application.TechnicalToolbox
{
    public class BleBisRecord
    {
        public BleBisRecord()
        {
            Encrypted = new Byte[] { 0x01 }; // 1 byte
            AddressType = new Byte[] { 0x01 }; // 1 byte
            Address = BleBisRecordHelper.GenerateRandomByteArray(6); // 6 bytes
            BroadcastId = BleBisRecordHelper.GenerateRandomByteArray(4); // 4 bytes
            // With ascii set, every byte of the code and the name falls between 0 and 127.
            BroadcastCode = BleBisRecordHelper.GenerateRandomByteArray(16, ascii: true); // 16 bytes
            Name = BleBisRecordHelper.GenerateRandomByteArray(32, ascii: true); // 32 bytes
            ProductId = BleBisRecordHelper.GenerateRandomByteArray(2); // 2 bytes
            ProductVersion = BleBisRecordHelper.GenerateRandomByteArray(2); // 2 bytes
            VendorId = BleBisRecordHelper.GenerateRandomByteArray(2); // 2 bytes
            Age = new Byte[] { 0x01 }; // 1 byte
        }

        /// <summary>
        /// These setters accept arrays of any length, so the 68-byte serialized size holds only
        /// while each field keeps its default length.
        /// </summary>
        public byte[] Encrypted { get; set; }
        public byte[] AddressType { get; set; }
        public byte[] Address { get; set; }
        public byte[] BroadcastId { get; set; }
        public byte[] BroadcastCode { get; set; }
        public byte[] Name { get; set; }
        public byte[] ProductId { get; set; }
        public byte[] ProductVersion { get; set; }
        public byte[] VendorId { get; set; }
        public byte[] Age { get; set; }

        public byte[] GetBytes()
        {
            var toReturn = new List<byte>();
            toReturn.AddRange(Encrypted);
            toReturn.AddRange(AddressType);
            toReturn.AddRange(Address);
            toReturn.AddRange(BroadcastId);
            toReturn.AddRange(BroadcastCode);
            toReturn.AddRange(Name);
            toReturn.AddRange(ProductId);
            toReturn.AddRange(ProductVersion);
            toReturn.AddRange(VendorId);
            toReturn.AddRange(Age); // age, variable length
            // Appended as a constant 0x00 after all fields. No value is computed over the
            // preceding bytes.
            toReturn.Add(0x00); // checksum
            return toReturn.ToArray();
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            Vendor vendor;
            // The lookup goes through the map's content comparer, so a VendorId array equal to a
            // stored key by content is found even when it is a different array instance.
            if (BleBisRecordConstants.ByteArrayToKnownVendorIdsMap.TryGetValue(VendorId, out vendor))
            {
                stringBuilder.Append(vendor.ToString() + " - ");
            }
            else
            {
                stringBuilder.Append(Vendor.Unknown.ToString() + " - ");
            }

            Product product;
            if (BleBisRecordConstants.ByteArrayToKnownProductIdsMap.TryGetValue(ProductId, out product))
            {
                stringBuilder.Append(product.ToString() + " - ");
            }
            else
            {
                stringBuilder.Append(Product.Unknown.ToString() + " - ");
            }

            // The hash code separates records that share a vendor and product label. Records that
            // are equal by content print the same value.
            stringBuilder.Append(CultureInfo.InvariantCulture, $"[hash code: {GetHashCode()}]");

            return stringBuilder.ToString();
        }

        public override bool Equals(Object obj)
        {
            // The exact type check means an instance of a derived type never equals a
            // BleBisRecord.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            BleBisRecord other = (BleBisRecord)obj;
            // With this comparer, a null field equals only a null field on the other record, and
            // any difference in length or byte makes the records unequal.
            ByteArrayEqualityComparer byteArrayEquality = new ByteArrayEqualityComparer();
            return byteArrayEquality.Equals(Encrypted, other.Encrypted) &&
                byteArrayEquality.Equals(AddressType, other.AddressType) &&
                byteArrayEquality.Equals(Address, other.Address) &&
                byteArrayEquality.Equals(BroadcastId, other.BroadcastId) &&
                byteArrayEquality.Equals(BroadcastCode, other.BroadcastCode) &&
                byteArrayEquality.Equals(Name, other.Name) &&
                byteArrayEquality.Equals(ProductId, other.ProductId) &&
                byteArrayEquality.Equals(ProductVersion, other.ProductVersion) &&
                byteArrayEquality.Equals(VendorId, other.VendorId) &&
                byteArrayEquality.Equals(Age, other.Age);
        }

        public override int GetHashCode()
        {
            ByteArrayEqualityComparer byteArrayEquality = new ByteArrayEqualityComparer();
            // Multiplication binds tighter than XOR, so only Age's hash is multiplied by 0x18D
            // before it joins the XOR of the other nine per-field hashes. A null field throws
            // ArgumentNullException from the comparer.
            return byteArrayEquality.GetHashCode(Encrypted) ^
                byteArrayEquality.GetHashCode(AddressType) ^
                byteArrayEquality.GetHashCode(Address) ^
                byteArrayEquality.GetHashCode(BroadcastId) ^
                byteArrayEquality.GetHashCode(BroadcastCode) ^
                byteArrayEquality.GetHashCode(Name) ^
                byteArrayEquality.GetHashCode(ProductId) ^
                byteArrayEquality.GetHashCode(ProductVersion) ^
                byteArrayEquality.GetHashCode(VendorId) ^
                byteArrayEquality.GetHashCode(Age) * 0x18D;
        }

        public static bool operator ==(BleBisRecord obj1, BleBisRecord obj2)
        {
            // ReferenceEquals covers the case where both operands are null. The casts to Object
            // below avoid calling this operator recursively.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            else if (((Object)obj1 == null) || ((Object)obj2 == null))
            {
                return false;
            }
            return obj1.Equals(obj2);
        }

        public static bool operator !=(BleBisRecord obj1, BleBisRecord obj2)
        {
            return !(obj1 == obj2);
        }
    }
}
