/*
 * Gives IVersionReportingSerializer<T> the same file, string and byte sources as
 * SerializerExtensions, but each one only reads the stored version through GetVersion instead of
 * the full object.
 */
using System;
using System.IO;

namespace PRINOZO.Common.Serialization
{
    using PRINOZO.Common.Extensions.System;

    public static class VersionReportingSerializerExtensions
	{
		/// <summary>
		/// The file is opened through the directory service, by default DirectoryService.Common,
		/// and closed as soon as the version has been read.
		/// </summary>
		public static Version GetVersionFromFile<T>(this IVersionReportingSerializer<T> serializer, string filePath, IDirectoryService directoryService = null)
		{
			directoryService = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
			using (var file = directoryService.OpenReadFile(filePath))
			{
				return serializer.GetVersion(file);
			}
		}

		public static Version GetVersionFromString<T>(this IVersionReportingSerializer<T> serializer, string stringSerialization)
		{
			using (var memStream = new MemoryStream(stringSerialization.GetUtf8Bytes()))
			{
				return serializer.GetVersion(memStream);
			}
		}

		public static Version GetVersionFromBytes<T>(this IVersionReportingSerializer<T> serializer, byte[] byteSerialization)
		{
			using (var memStream = new MemoryStream(byteSerialization))
			{
				return serializer.GetVersion(memStream);
			}
		}

		/// <summary>
		/// Wraps the serializer in VersionReportingEncryptedSerializer unless it already is one, so
		/// the result still reports versions and is never encrypted twice.
		/// </summary>
		public static IVersionReportingSerializer<T> WithEncryption<T>(this IVersionReportingSerializer<T> serializer)
		{
			return serializer is VersionReportingEncryptedSerializer<T> ? serializer : new VersionReportingEncryptedSerializer<T>(serializer);
		}
	}
}
