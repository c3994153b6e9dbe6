/*
 * Writes and reads the four fields that every marshalled exception shares: message, HResult,
 * source and stack trace. The reader must take them in exactly the order the writer produced them.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Exceptions
{
    internal static class ExceptionSerializationExtensions
    {
        public static void SerializeBaseExceptionDetails(this Exception ex, Stream stream)
        {
            stream.WriteString(ex.Message);
            // HResult goes out as four raw BitConverter bytes in the machine's byte order.
            stream.Write(BitConverter.GetBytes(ex.HResult), 0, sizeof(int));
            stream.WriteString(ex.Source);
            stream.WriteString(ex.StackTrace);
        }

        public static (string message, int hResult, string source, string stackTrace) DeserializeBaseExceptionDetails(this Stream stream, Enum commandId)
        {
            // commandId is only passed through to each read helper.
            string message = stream.ReadString(commandId);
            int hRes = stream.ReadInt32(commandId);
            string source = stream.ReadString(commandId);
            string stackTrace = stream.ReadString(commandId);

            return (message, hRes, source, stackTrace);
        }
    }
}
