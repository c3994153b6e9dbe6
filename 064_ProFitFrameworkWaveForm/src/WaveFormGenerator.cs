/*
 * Turns raw 16-bit sample blocks into per-block minimum and maximum peaks, and saves those peaks
 * as an indented XML file that can be read back later. A caller passes byte buffers one at a time
 * to AddNextBlock. Each buffer is laid over a fixed 1280-short struct, and its extremes are added
 * to two parallel lists. BuildWFMData then copies both lists and finds the overall extremes.
 * Separate static helpers write and read the XML file, and compute, store and read an MD5 hex
 * checksum for a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ProFit.Framework.WaveForm
{
    internal struct WaveFormat
    {
        public string GroupID;
        public uint FileLength;
        public string RiffType;
        public string FormatChunk;
        public uint FormatChunkSize;
        public ushort FormatTag;
        public ushort Channels;
        public uint SamplesPerSec;
        public uint AverageBytesPerSec;
        public ushort BlockAlign;
        public ushort BitsPerSample;
        public string DataChunk;
        public uint Samples;
    }

    internal struct WaveBlock
    {
        /// <summary>
        /// SizeConst fixes the marshaled array at 1280 shorts, so one block occupies 1280 × 2 =
        /// 2560 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1280)]
        public short[] WaveInfo;
    }

    public class WaveFormGenerator
    {
        /// <summary>
        /// Holds the marshaled size of one WaveBlock, 2560 bytes, which is how many bytes one
        /// AddNextBlock call turns into a min/max pair.
        /// </summary>
        public static int WaveBlockSize = Marshal.SizeOf(typeof(WaveBlock));

        /// <summary>
        /// The two lists are parallel: index i in each holds the minimum and maximum of the i-th
        /// block added.
        /// </summary>
        private List<int> m_minDataList;
        private List<int> m_maxDataList;

        private const string WFM_FILE_EXTENSION = ".wfm";

        public WaveFormGenerator()
        {
            m_minDataList = new List<int>();
            m_maxDataList = new List<int>();
        }

        public void AddNextBlock(byte[] data)
        {
            int minimum, maximum;
            WaveBlock newBlock = (WaveBlock)ConvertByteArrayToStruct(data, typeof(WaveBlock));
            // The callee takes maximum before minimum, so the out arguments are listed in that
            // order here.
            GetWaveBlockDataMinMax(newBlock, out maximum, out minimum);
            m_minDataList.Add(minimum);
            m_maxDataList.Add(maximum);
        }

        /// <summary>
        /// Starting from the opposite extremes lets the first sample set both values. For example,
        /// samples {-5, 3, 0} give minimum -5 and maximum 3. Every short fits in the int range.
        /// </summary>
        private void GetWaveBlockDataMinMax(WaveBlock waveBlock, out int maximum, out int minimum)
        {
            minimum = Int32.MaxValue;
            maximum = Int32.MinValue;

            foreach (short aShort in waveBlock.WaveInfo)
            {
                if (aShort < minimum)
                    minimum = aShort;

                if (aShort > maximum)
                    maximum = aShort;
            }
        }

        /// <summary>
        /// If no blocks were added, both loops are skipped. Maximum then stays Int32.MinValue,
        /// Minimum stays Int32.MaxValue, and both arrays are empty.
        /// </summary>
        public WFMData BuildWFMData()
        {
            int absoluteMaximum = Int32.MinValue;
            int absoluteMinimum = Int32.MaxValue;
            WFMData wfmData = new WFMData();

            foreach (int aMax in m_maxDataList)
            {
                if (aMax > absoluteMaximum)
                    absoluteMaximum = aMax;
            }

            foreach (int aMin in m_minDataList)
            {
                if (aMin < absoluteMinimum)
                    absoluteMinimum = aMin;
            }

            wfmData.Maximum = absoluteMaximum;
            wfmData.MaximumData = m_maxDataList.ToArray();

            wfmData.Minimum = absoluteMinimum;
            wfmData.MinimumData = m_minDataList.ToArray();

            return wfmData;
        }

        static object ConvertByteArrayToStruct(byte[] data, Type type)
        {
            // Pinning stops the garbage collector from moving the array while PtrToStructure
            // copies from its address. The handle is freed right after the copy, so the returned
            // struct does not depend on the pinned buffer.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            object structure = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            handle.Free();
            return structure;
        }

        /// <summary>
        /// Writes the WFM data to an wfm-file.
        /// </summary>
        public static void WriteWFMData(string filePath, WFMData waveformData, string mediaPlayerFolder)
        {
            WriteWFMData(filePath, waveformData, mediaPlayerFolder, false);
        }

        /// <summary>
        /// Writes the WFM data to an wfm-file.
        /// </summary>
        public static void WriteWFMData(string filePath, WFMData waveformData, string mediaPlayerFolder,
            bool isFMODEvent)
        {
            // The output name is the input file's name without its extension, plus .wfm, placed in
            // mediaPlayerFolder. For example, "song.mp3" becomes "song.wfm", and an existing file
            // with that name is replaced.
            var stream = new XmlTextWriter(Path.Combine(
                                               mediaPlayerFolder,
                                               Path.GetFileNameWithoutExtension(filePath) + WFM_FILE_EXTENSION)
                                               , Encoding.UTF8);
            stream.Formatting = Formatting.Indented;
            stream.Indentation = 4;
            stream.WriteStartDocument();
            stream.WriteStartElement("wfm");
            // The loop length comes from MaximumData, and MinimumData is read at the same index,
            // so both arrays are expected to have equal length.
            for (int i = 0; i < waveformData.MaximumData.Length; i++)
            {
                stream.WriteStartElement("data");
                stream.WriteAttributeString("MAX", XmlConvert.ToString(waveformData.MaximumData[i]));
                stream.WriteAttributeString("MIN", XmlConvert.ToString(waveformData.MinimumData[i]));
                stream.WriteEndElement();
            }

            stream.WriteEndElement();
            stream.Flush();
            stream.Close();
        }

        /// <summary>
        /// Reads a WFM-File and returns its contents.
        /// </summary>
        public static WFMData ReadWFMData(string filePath)
        {
            // A missing file returns the default struct: zero extremes and null arrays.
            WFMData wFMData = new WFMData();
            if (!File.Exists(filePath))
            {
                return wFMData;
            }

            List<int> maxDataList = new List<int>();
            List<int> minDataList = new List<int>();
            int maximum = Int32.MinValue;
            int minimum = Int32.MaxValue;
            var stream = new XmlTextReader(filePath);
            // With DTD processing prohibited, a document containing a DTD makes Read throw instead
            // of processing it.
            stream.DtdProcessing = DtdProcessing.Prohibit;

            //Read file
            try
            {
                while (stream.Read())
                {
                    // The XML declaration node is named "xml". A version other than 1.0 returns
                    // the empty struct early, and the finally block still closes the reader.
                    if (stream.Name == "xml")
                    {
                        if (stream.GetAttribute("version") != "1.0")
                        {
                            return wFMData;
                        }
                    }

                    // Each data node adds one MAX and one MIN value, and the extremes are tracked
                    // while reading, so the result has the same shape as BuildWFMData's. A
                    // non-integer attribute makes XmlConvert throw after the reader is closed.
                    if (stream.Name == "data")
                    {
                        var maxValue = XmlConvert.ToInt32(stream.GetAttribute("MAX"));
                        maxDataList.Add(maxValue);
                        if (maxValue > maximum)
                            maximum = maxValue;
                        var minValue = XmlConvert.ToInt32(stream.GetAttribute("MIN"));
                        minDataList.Add(minValue);
                        if (minValue < minimum)
                            minimum = minValue;
                    }
                }
            }
            finally
            {
                stream.Close();
            }

            // If no data nodes were found, the extremes keep their starting sentinel values and
            // the arrays are empty.
            wFMData.Maximum = maximum;
            wFMData.Minimum = minimum;
            wFMData.MaximumData = maxDataList.ToArray();
            wFMData.MinimumData = minDataList.ToArray();

            return wFMData;
        }

        /// <summary>
        /// Only the first line is returned, which matches the single line written by
        /// CreateCheckSumFile. A missing file yields an empty string.
        /// </summary>
        public static string ReadMD5File(string md5Path)
        {
            if (!File.Exists(md5Path))
            {
                return String.Empty;
            }

            using (StreamReader sr = File.OpenText(md5Path))
            {
                return sr.ReadLine();
            }
        }

        public static string GetCheckSum(string path)
        {
            MD5 md5 = MD5.Create();

            var hashString = new StringBuilder();
            using (var streamToRead = File.OpenRead(path))
            {
                // Each hash byte becomes two lowercase hex digits, so MD5's 16 bytes produce a
                // 32-character string.
                foreach (var aByte in md5.ComputeHash(streamToRead))
                    hashString.Append(aByte.ToString("x2", CultureInfo.InvariantCulture).ToLowerInvariant());
            }

            return hashString.ToString();
        }

        /// <summary>
        /// Writes the checksum as one line to md5Path, replacing any existing content, and returns
        /// the same string so the caller can compare it without reading the file again.
        /// </summary>
        public static string CreateCheckSumFile(string fileName, string md5Path)
        {
            string md5 = GetCheckSum(fileName);

            using (StreamWriter sw = File.CreateText(md5Path))
            {
                sw.WriteLine(md5);
            }

            return md5;
        }
    }

    /// <summary>
    /// Maximum and Minimum hold the overall extremes, while the two arrays hold one value per block
    /// at matching indices.
    /// </summary>
    public struct WFMData
    {
        public int Maximum;
        public int Minimum;
        public int[] MaximumData;
        public int[] MinimumData;
    }
}
