using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    // from https://btprodspecificationrefs.blob.core.windows.net/assigned-numbers/Assigned%20Number%20Types/Assigned_Numbers.pdf
    //            Adv_Data[i] : Length[0] – Type_Field[1] – Data[2,3,4 . . . Length-2,]
    //
    // Bluetooth Core Specification v4.2 [Vol 3], "AD Types for Extended Advertising" section
    public class BleAdvertisingData : IBleAdvertisingData, IEquatable<BleAdvertisingData>
    {
        /// <summary>
        /// The array is kept by reference and not copied, so a caller that mutates it afterwards
        /// changes this instance's data and its hash code.
        /// </summary>
        protected readonly byte[] _advertisingData;
        public BleAdvertisingData(AdvertisingDataType advertisingDataType, byte[] advertisingData, bool? wasExtendedAdvertisement = null)
        {
            advertisingData.ThrowIfNull(nameof(advertisingData));
            _advertisingData = advertisingData;
            AdvertisingDataType = advertisingDataType;
            WasExtendedAdvertisement = wasExtendedAdvertisement;
        }

        public AdvertisingDataType AdvertisingDataType { get; protected set; }
        // raw data - does not include preceding length or type fields
        public IReadOnlyList<byte> AdvertisingData => _advertisingData;
        public bool? WasExtendedAdvertisement { get; protected set; }

        public override bool Equals(object obj)
        {
            bool result;
            BleAdvertisingData bleAdvertisingData = obj as BleAdvertisingData;
            if (bleAdvertisingData != null)
                result = Equals(bleAdvertisingData);
            else
                result = false;
            return result;
        }

        public bool Equals(BleAdvertisingData other)
        {
            if (other == null)
                return false;
            if (object.ReferenceEquals(this, other))
                return true;
            // The lengths are compared before the bytes so that structures of differing size are
            // rejected without scanning their content.
            if (AdvertisingDataType != other.AdvertisingDataType || (_advertisingData?.Length ?? 0) != (other.AdvertisingData?.Count ?? 0))
                return false;
            // This only returns when both sides are null, since the constructor rejects a null
            // array and the lengths already matched.
            if (_advertisingData == null)
                return true;
            ReadOnlySpan<byte> thisData = _advertisingData.AsSpan();
            ReadOnlySpan<byte> otherData = other._advertisingData.AsSpan();
            if (thisData.SequenceEqual(otherData))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Equal instances hash equally because the same type and bytes feed the hash, e.g. type
        /// 0x09 with data {0x41} gives ((5381*33)+65)*33+9.
        /// </summary>
        public override int GetHashCode()
        {
            int dataHash = 0;
            if (_advertisingData != null)
                foreach (byte value in _advertisingData)
                    dataHash = unchecked((dataHash * 31) + value);
            return unchecked(((5381 * 33) + dataHash) * 33 + (byte)AdvertisingDataType);
        }

        public static Dictionary<AdvertisingDataType, List<IBleAdvertisingData>> ParseRawAdvertisingDataPayloadAsAdvertisingDataStructures(byte[] rawAdvertisingData, bool isExtendedAdvertisement)
        {
            rawAdvertisingData.ThrowIfNull(nameof(rawAdvertisingData));
            // Three bytes is the smallest complete structure: one length byte, one type byte and
            // one data byte.
            if (rawAdvertisingData.Length < 3)
                throw new ArgumentOutOfRangeException(nameof(rawAdvertisingData), "BleAdvertisingData requires a byte array of at least three bytes to parse a BLE AD structure.");

            // parse raw bytes - probably can't preallocate the exact number of elements
            // but we can allocate fewer potential elements than if we don't use any knowledge of the structure of the raw data
            // generally typically a lot of terminating null bytes so just leave 1/3 of rawAdvertisingData for potential parsed structures
            int maxNumberOfPotentialStructures = rawAdvertisingData.Length / 3;
            var parsedRawData = new Dictionary<AdvertisingDataType, List<Tuple<int, int>>>(maxNumberOfPotentialStructures);
            for (int i = 0; i < rawAdvertisingData.Length;)
            {
                // The length byte counts the type byte plus the data, not itself, so a structure
                // spans 1 + structureLength bytes.
                byte structureLength = rawAdvertisingData[i];
                // A zero length marks the start of padding, so parsing stops there and any bytes
                // after it are ignored.
                if (structureLength == 0)
                    break;

                // This rejects any structure whose type and data would run past the end, e.g.
                // length 3 at index 7 of a 10-byte payload needs indices 8 to 10.
                if (structureLength >= rawAdvertisingData.Length - i)
                    throw new ArgumentOutOfRangeException(nameof(rawAdvertisingData), FormattableString.Invariant($"Malformed AD structure - length {structureLength} at index {i} was out of range."));

                var advertisingDataType = (AdvertisingDataType)rawAdvertisingData[i + 1];
                // Repeated AD types share one list of ranges, so a later occurrence is appended
                // after the earlier ones in payload order.
                if (!parsedRawData.TryGetValue(advertisingDataType, out List<Tuple<int, int>> structureRange))
                    parsedRawData.Add(advertisingDataType, structureRange = new List<Tuple<int, int>>(1 + (rawAdvertisingData.Length - (i + structureLength)) / 3));

                // the lengthPrefix in the BleAdvertisingData structures is everything from the offset of the AD type after the length field until the end of the AD structure
                // AD type field can be computed from knowing the type here as the value of the dictionary
                var lengthPrefix = structureLength - 1;
                // Data starts after the length and type bytes, and it is structureLength - 1 bytes
                // long because the type byte is counted in the length.
                var offset = i + 2;
                structureRange.Add(new Tuple<int, int>(offset, lengthPrefix));
                i += 1 + structureLength;
            }

            // now transform the sets of data into BleAdvertisingData structures
            var result = new Dictionary<AdvertisingDataType, List<IBleAdvertisingData>>(parsedRawData.Count);
            foreach (var parsedDatum in parsedRawData)
            {
                var adStructures = new List<IBleAdvertisingData>(parsedDatum.Value.Count);
                foreach (var (offset, lengthPrefix) in parsedDatum.Value)
                {
                    // Each structure gets its own copied array, so the returned objects never
                    // share memory with the raw payload.
                    var adStructure = new byte[lengthPrefix];
                    Array.Copy(rawAdvertisingData, offset, adStructure, 0, adStructure.Length);
                    adStructures.Add(new BleAdvertisingData(parsedDatum.Key, adStructure, isExtendedAdvertisement));
                }

                result.Add(parsedDatum.Key, adStructures);
            }

            return result;
        }
    }
}
