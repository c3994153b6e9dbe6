/*
 * Maps receiver identification data to a ReceiverInfo in one of two ways. For a pair of A/D
 * counts, it matches inclusive count ranges read from an embedded XML resource, loading and
 * caching one list per catalog on first use. For a digital byte block, it parses a big-endian
 * header to find where the records start, reads type-length-value records into a dictionary, and
 * sets gain, output and receiver type from the known type codes. ConvertToInt and
 * ConvertToIntArray turn the raw bytes into integers for the second path.
 */
namespace PRINOZO.TeldeLia.DataAccess.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using System.Globalization;
    using PRINOZO.TeldeLia.Definition.ProductStructures;

    public class ReceiverInfoProvider : IReceiverInfoProvider
    {
        #region Constants

        /// <summary>
        /// Records with any other code are read but ignored, and code 5 is only consulted while a
        /// type-3 record is handled.
        /// </summary>
        private const int DigitalReceiverGainTypeCode = 1;
        private const int DigitalReceiverOutputTypeCode = 2;
        private const int DigitalReceiverTypeTypeCode = 3;
        private const int DigitalReceiverSensorCapabilitiesTypeCode = 5;

        private const string DefaultFileName = "ResistiveIDReceivers.xml";
        private const string PelvitixFileName = "ResistiveIDReceiversPelvitix.xml";

        #endregion

        #region Instance Variables

        /// <summary>
        /// Filled by PopulateLookupData; once a catalog has an entry it is never reloaded.
        /// </summary>
        private readonly Dictionary<ResistiveIDCatalog, List<ReceiverLookupData>> _lookupData = new Dictionary<ResistiveIDCatalog, List<ReceiverLookupData>>();
        #endregion

        #region Public Methods

        public ReceiverInfo GetReceiverInfo(int a2dCount1, int a2dCount2, ResistiveIDCatalog catalog)
        {
            if (!_lookupData.ContainsKey(catalog))
            {
                PopulateLookupData(catalog);
            }

            // Bounds are inclusive and the first match in XML order wins: with Count1 100–200 and
            // Count2 50–80, the counts (150, 60) and (200, 80) match, but (201, 60) does not.
            var found = _lookupData[catalog] // Search for an acceptable Range Value
                        .FirstOrDefault(x => x.Count1Min <= a2dCount1
                                             && a2dCount1 <= x.Count1Max
                                             && x.Count2Min <= a2dCount2
                                             && a2dCount2 <= x.Count2Max);

            return found?.ReceiverInfo; // Return a found range or null (to indicate no info)
        }

        public ReceiverInfo GetReceiverInfo(byte[] digitalReceiverData)
        {
            // Maps each record type to its decoded values; Add throws ArgumentException if the
            // same type code appears twice.
            var digitalReceiver = new Dictionary<int, int[]>();

            using (var stream = new MemoryStream(digitalReceiverData))
            {
                stream.Position = 0;
                // Only ReadBytes is used, so the reader's text encoding has no effect.
                using (var reader = new BinaryReader(stream, Encoding.BigEndianUnicode))
                {
                    // Dummy Read for Nothing
                    ConvertToInt(reader.ReadBytes(2));
                    ConvertToInt(reader.ReadBytes(1));
                    ConvertToInt(reader.ReadBytes(2));
                    ConvertToInt(reader.ReadBytes(3));
                    var dataOffset = ConvertToInt(reader.ReadBytes(2));
                    ConvertToInt(reader.ReadBytes(3));
                    ConvertToInt(reader.ReadBytes(2));
                    ConvertToInt(reader.ReadBytes(1));

                    // The offset counts from the start of the array, so any bytes between the
                    // header and that offset are skipped.
                    stream.Position = dataOffset;

                    // Each record is a 2-byte type code, a 2-byte byte count and that many value
                    // bytes, grouped into 4-byte integers.
                    while (stream.Position < digitalReceiverData.Length)
                    {
                        var type = ConvertToInt(reader.ReadBytes(2));
                        var numBytes = ConvertToInt(reader.ReadBytes(2));
                        var values = ConvertToIntArray(reader.ReadBytes(numBytes));

                        digitalReceiver.Add(type, values);
                    }
                }
            }

            var receiverInfo = new ReceiverInfo();

            foreach (var kvp in digitalReceiver)
            {
                switch (kvp.Key)
                {
                    case DigitalReceiverGainTypeCode:
                        // Only the first integer of a record is used, so each handled record needs
                        // at least one value byte.
                        receiverInfo.Gain = kvp.Value[0];
                        break;
                    case DigitalReceiverOutputTypeCode:
                        receiverInfo.Output = kvp.Value[0];
                        break;
                    case DigitalReceiverTypeTypeCode:
                        // Zero means a stock receiver; any other value is resolved through the
                        // sensor-capabilities record, where a first value of 1 gives
                        // StockWithMicReceiver and anything else, or no such record, gives
                        // CustomHealthableReceiver.
                        if (kvp.Value[0] == 0)
                        {
                            receiverInfo.ReceiverType = RICReceiverType.StockReceiver;
                        }
                        else
                        {
                            bool sensorCapabilitiesValueFound = digitalReceiver.TryGetValue(DigitalReceiverSensorCapabilitiesTypeCode, out int[] sensorCapabilitiesValue);
                            receiverInfo.ReceiverType = sensorCapabilitiesValueFound && sensorCapabilitiesValue[0] == 1 ? RICReceiverType.StockWithMicReceiver : RICReceiverType.CustomHealthableReceiver;
                        }

                        break;
                }
            }

            // Properties with no matching record keep their default values.
            return receiverInfo;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reverses the big-endian input in place, then reads it with BitConverter in the machine's
        /// byte order, so on a little-endian machine the bytes {0x01, 0x02} become 0x0102 = 258.
        /// </summary>
        private static int ConvertToInt(byte[] input)
        {
            Array.Reverse(input);

            switch (input.Length)
            {
                case 1:
                    return input[0];
                case 2:
                    // Two bytes are read as signed, so {0xFF, 0xFF} gives -1.
                    return BitConverter.ToInt16(input, 0);
                // The zero becomes the high byte, so three bytes read as unsigned: {0xFF, 0xFF,
                // 0xFF} gives 16777215.
                case 3:
                    // Pad 0 byte to have the three bytes be padded for the Int32 so the array will always be 4 bytes long
                    return BitConverter.ToInt32(new byte[] { input[0], input[1], input[2], 0x00 }, 0);
                case 4:
                    return BitConverter.ToInt32(input, 0);
                default:
                    throw new NotSupportedException("Can not convert more than 4 bytes into an Int");
            }
        }

        /// <summary>
        /// Splits the input into 4-byte big-endian integers, and any 1–3 byte tail becomes one last
        /// value: 6 bytes give 2 entries, bytes 0–3 and then bytes 4–5 as a signed 16-bit value.
        /// Empty input gives an empty array.
        /// </summary>
        private static int[] ConvertToIntArray(byte[] input)
        {
            var output = input.Length % 4 == 0
                          ? new int[input.Length / 4]
                          : new int[(input.Length / 4) + 1];

            var outputIndex = 0;
            for (var i = 0; i < input.Length; i += 4)
            {
                if (i + 4 <= input.Length)
                {
                    output[outputIndex] = ConvertToInt(new[] { input[i], input[i + 1], input[i + 2], input[i + 3] });
                }
                else
                {
                    // Here outputIndex * 4 equals i, so this takes the remaining 1–3 bytes.
                    output[outputIndex] = ConvertToInt(input.Skip(outputIndex * 4).ToArray());
                }

                outputIndex++;
            }

            return output;
        }

        private void PopulateLookupData(ResistiveIDCatalog catalog)
        {
            // Only the default catalogue uses the standard file; every other catalogue value uses
            // the Pelvitix file.
            var fileName = catalog == default(ResistiveIDCatalog) ? DefaultFileName : PelvitixFileName;
            // The manifest resource name joins the namespace and file name with a dot, e.g.
            // PRINOZO.TeldeLia.DataAccess.SQLite.ResistiveIDReceivers.xml.
            string path = FormattableString.Invariant($"{typeof(ReceiverInfoProvider).Namespace}.{fileName}");

            XDocument doc;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                doc = XDocument.Load(stream);
            }

            // The root element must be RID_Data; Receiver elements are taken at any depth below it
            // in document order, which sets match priority in GetReceiverInfo.
            var receivers = doc.Element("RID_Data").Descendants("Receiver");
            var lookupData = new List<ReceiverLookupData>();
            foreach (var receiver in receivers)
            {
                var count1Min = receiver.Element("Count1Min");
                var count2Min = receiver.Element("Count2Min");
                var count1Max = receiver.Element("Count1Max");
                var count2Max = receiver.Element("Count2Max");
                var type = receiver.Element("ReceiverType");
                var output = receiver.Element("Output");
                var gain = receiver.Element("Gain");
                // A Receiver missing any of the seven elements is left out, but a non-numeric
                // value or a type name not in RICReceiverType makes the parse throw.
                if (count1Min == null || count2Min == null || count1Max == null || count2Max == null || type == null || output == null || gain == null)
                {
                    continue;
                }

                var data = new ReceiverLookupData
                {
                    Count1Min = int.Parse(count1Min.Value, NumberStyles.Integer, CultureInfo.InvariantCulture),
                    Count1Max = int.Parse(count1Max.Value, NumberStyles.Integer, CultureInfo.InvariantCulture),
                    Count2Min = int.Parse(count2Min.Value, NumberStyles.Integer, CultureInfo.InvariantCulture),
                    Count2Max = int.Parse(count2Max.Value, NumberStyles.Integer, CultureInfo.InvariantCulture),

                    ReceiverInfo = new ReceiverInfo
                    {
                        ReceiverType = (RICReceiverType)Enum.Parse(typeof(RICReceiverType), type.Value),
                        Output = int.Parse(output.Value, NumberStyles.Integer, CultureInfo.InvariantCulture),
                        Gain = int.Parse(gain.Value, NumberStyles.Integer, CultureInfo.InvariantCulture)
                    }
                };

                lookupData.Add(data);
            }

            // Stored only after every Receiver has parsed, so a load that threw leaves no entry
            // and is retried on the next call.
            _lookupData[catalog] = lookupData;
        }

        #endregion

        #region Private classes

        private class ReceiverLookupData
        {
            public int Count1Min { get; set; }

            public int Count1Max { get; set; }

            public int Count2Min { get; set; }

            public int Count2Max { get; set; }

            public ReceiverInfo ReceiverInfo { get; set; }
        }
        #endregion
    }
}
