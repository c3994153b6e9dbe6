/*
 * Collects the numbers that describe the BLE BIS records file (file id, total length, per-record
 * length and version header length), together with fixed identifier byte arrays and lookup tables
 * that map vendor and product id bytes to enum values. The tables are built with
 * ByteArrayEqualityComparer, so an id array read from elsewhere matches a stored key by its
 * contents rather than by reference, which an ordinary byte[] key would require.
 * BleBisRecord.ToString relies on these tables and falls back to Unknown for any id not listed.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Constant values for BLE BIS Record data types.
    /// </summary>
    static class BleBisRecordConstants
    {
        /// <summary>
        /// The BLE BIS Records File Id
        /// </summary>
        public const UInt16 BleBisRecordsFileId = 0x0002; // 2

        /// <summary>
        /// The total is 12 version bytes plus 14 records of 68 bytes (952), which gives 964.
        /// </summary>
        public const UInt32 BleBisRecordFileLength = 964; // 14 * 68 = 952 + 12 bytes for effective request

        /// <summary>
        /// The Ble Bis Record length.
        /// </summary>
        public const Int32 BleBisIndividualRecordLength = 68;

        /// <summary>
        /// The version bytes ahead of the records: the 12 bytes of the file length above past its 14 records.
        /// </summary>
        public const Int32 BleBisRecordsVersionLength = 12;

        /// <summary>
        /// The Floo-Goo MAC address
        /// </summary>
        public const String DEFAULT_FLOO_GOO_MAC_ADDRESS = "5C:B6:CC";

        /// <summary>
        /// The Floo-Goo broadcast code.
        /// </summary>
        public const String DEFAULT_FLOO_GOO_BROADCAST_CODE = "<BROADCAST_CODE>";

        /// <summary>
        /// The Zenrovio Vendor ID, from the BLE SIG website: https://www.bluetooth.com/specifications/assigned-numbers/company-identifiers
        /// </summary>
        public static readonly byte[] ZenrovioVendorId = { 0xBA, 0x00 };

        /// <summary>
        /// The TVStreamer ProductId.
        /// </summary>
        public static readonly byte[] TVStreamerProductId = { 0x05, 0x80 };

        /// <summary>
        /// The Floo-Goo ProductId.
        /// </summary>
        public static readonly byte[] FlooGooProductId = { 0x12, 0x80 };

        /// <summary>
        /// The Floo-Goo broadcast id.
        /// </summary>
        public static readonly byte[] FlooGooBroadcastId = { 0x0B, 0x1F, 0x00, 0x00 };

        /// <summary>
        /// The Byte array comparer to map to know Vendor ids
        /// </summary>
        public static Dictionary<byte[], Vendor> ByteArrayToKnownVendorIdsMap = new Dictionary<byte[], Vendor>(new ByteArrayEqualityComparer())
        {
            // vendor
            { ZenrovioVendorId, Vendor.Zenrovio },
        };

        /// <summary>
        /// The Byte array comparer to map to know Product ids
        /// </summary>
        public static Dictionary<byte[], Product> ByteArrayToKnownProductIdsMap = new Dictionary<byte[], Product>(new ByteArrayEqualityComparer())
        {
            // product
            { TVStreamerProductId, Product.TVStreamer },
            { FlooGooProductId, Product.FlooGoo },
        };

    }
}
