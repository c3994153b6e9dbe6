/*
 * Maps the firmware configuration element to six 16-bit integers that XmlSerializer parses from
 * element text. A missing element leaves 0, and non-numeric text or a value outside -32768 to
 * 32767 makes deserialization throw.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentFirmwareConfigurationEntity
	{
		/// <summary>
		/// The attribute keeps the XML name FirmwareID; without it the serializer would look for
		/// FirmwareId and miss the data.
		/// </summary>
		[XmlElement("FirmwareID")]
		public short FirmwareId { get; set; }
		public short FittingBreakingVersion { get; set; }
		public short FittingCompatibleVersion { get; set; }
		[XmlElement("PlatformID")]
		public short PlatformId { get; set; }
		public short PlatformVersion { get; set; }
		[XmlElement("FirmwareDatabaseID")]
		public short FirmwareDatabaseId { get; set; }
	}
}
