using System;
using System.IO;
using System.Text;

namespace MineDex.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// Builds and opens the public data blobs of office-system records. A device blob holds the
    /// manufacturer code, then the type name and the serial number (each a length byte and UTF-8
    /// text). A fitting blob is the fixed public fitting area of
    /// <see cref="PublicFittingDataWithPrivateArea"/> followed by the module's private data.
    /// </summary>
    public static class BlobProvider
    {
        private const int PUBLIC_FITTING_DATA_LENGTH = 134;
        private const int MAX_TEXT_LENGTH = byte.MaxValue;

        public static byte[] GetDeviceBlob(int manufacturerCode, DevicePublicData devicePublicData)
        {
            if (devicePublicData == null)
                throw new ArgumentNullException(nameof(devicePublicData));

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((short) manufacturerCode);
                WriteText(writer, devicePublicData.TypeName);
                WriteText(writer, devicePublicData.SerialNumber);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>Returns the device data of a blob, or null when the blob is missing or not a device blob.</summary>
        public static DevicePublicData GetPublicDataFromDeviceBlob(byte[] blob)
        {
            if (blob == null || blob.Length < 4)
                return null;

            try
            {
                using (var reader = new BinaryReader(new MemoryStream(blob)))
                {
                    reader.ReadInt16();
                    var data = new DevicePublicData { TypeName = ReadText(reader), SerialNumber = ReadText(reader) };
                    return reader.BaseStream.Position == blob.Length ? data : null;
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        /// <summary>Returns the private data that follows the public fitting area, or null when there is none.</summary>
        public static byte[] CrackOpenFittingBlobToGetPrivateData(byte[] blob)
        {
            if (blob == null || blob.Length <= PUBLIC_FITTING_DATA_LENGTH)
                return null;

            var privateData = new byte[blob.Length - PUBLIC_FITTING_DATA_LENGTH];
            Array.Copy(blob, PUBLIC_FITTING_DATA_LENGTH, privateData, 0, privateData.Length);
            return privateData;
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            int length = Math.Min(bytes.Length, MAX_TEXT_LENGTH);
            writer.Write((byte) length);
            writer.Write(bytes, 0, length);
        }

        private static string ReadText(BinaryReader reader)
        {
            int length = reader.ReadByte();
            byte[] bytes = reader.ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException();
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
