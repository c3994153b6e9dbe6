/*
 * Writes a HiPro version record to a stream as six strings followed by two booleans, and reads it
 * back in the same field order. The two methods must change together, because the fields carry no
 * names and any reordering shifts every later value.
 */
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.HiPro
{
	internal static class HiProProxyVersionSerializer
	{
		public static void SerializeToStream(FCP.Programmers.HiPro.HiProVersion ver, Stream stream)
		{
			stream.WriteString(ver.Name);
			stream.WriteString(ver.Version);
			stream.WriteString(ver.SerialNumber);
			stream.WriteString(ver.DllVersion);
			stream.WriteString(ver.MonitorVersion);
			stream.WriteString(ver.ComPort);
			stream.WriteBool(ver.SupportsHighSpeed);
			stream.WriteBool(ver.IsUsb);
		}

		/// <summary>
		/// The commandId is only handed on to each read call. The reads run in the same order as
		/// the writes in SerializeToStream.
		/// </summary>
		public static FCP.Programmers.HiPro.HiProVersion DeserializeFromStream(Stream stream, Enum commandId)
		{
			return new FCP.Programmers.HiPro.HiProVersion()
			{
				Name = stream.ReadString(commandId),
				Version = stream.ReadString(commandId),
				SerialNumber = stream.ReadString(commandId),
				DllVersion = stream.ReadString(commandId),
				MonitorVersion = stream.ReadString(commandId),
				ComPort = stream.ReadString(commandId),
				SupportsHighSpeed = stream.ReadBool(commandId),
				IsUsb = stream.ReadBool(commandId)
			};
		}
	}
}
