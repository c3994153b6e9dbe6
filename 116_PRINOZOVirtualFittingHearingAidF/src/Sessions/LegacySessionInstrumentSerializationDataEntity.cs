/*
 * Maps one serialized data document to typed sections: identity, firmware and fitting records,
 * numbered memory sections, indicators, and many sections that share the generic settings
 * collection shape. XmlElement names map properties to the XML section names, while unattributed
 * properties use their own names as element names. Sections missing from the XML stay null, and
 * elements with no matching property are skipped on read.
 */
using System;
using System.Xml.Serialization;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.Sessions
{
	[Serializable]
	public class LegacySessionInstrumentSerializationDataEntity
	{
		/// <summary>
		/// Read from the version attribute and parsed as int; non-numeric text makes
		/// deserialization throw, and a missing attribute leaves 0.
		/// </summary>
		[XmlAttribute("version")]
		public int Version { get; set; }

		[XmlElement("SectionAudiologyIdentityMDA")]
		public LegacySessionInstrumentSectionAudiologyIdentityMdaEntity AudiologyIdentity { get; set; }

		[XmlElement("SectionFirmwareConfig")]
		public LegacySessionInstrumentSectionFirmwareConfigEntity FirmwareConfiguration { get; set; }

		[XmlElement("SectionFittingMDA")]
		public LegacySessionInstrumentSectionFittingMdaEntity FittingMda { get; set; }

		[XmlElement("MicAndRecvrCalibExtensionData")]
		public LegacySessionInstrumentSettingsCollectionEntity MicrophoneAndReceiverCalibrationExtensionData { get; set; }

		/// <summary>
		/// No XmlElement name is given, so the XML elements are WirelessInformation1 and
		/// WirelessInformation2 as written.
		/// </summary>
		public LegacySessionInstrumentSettingsCollectionEntity WirelessInformation1 { get; set; }
		public LegacySessionInstrumentSettingsCollectionEntity WirelessInformation2 { get; set; }

		[XmlElement("WIC_Configuration")]
		public LegacySessionInstrumentSettingsCollectionEntity WirelessConfiguration { get; set; }

		[XmlElement("CM3RAM")]
		public LegacySessionInstrumentSettingsCollectionEntity Cm3Ram { get; set; }

		[XmlElement("SectionReceiverLinearity")]
		public LegacySessionInstrumentSettingsCollectionEntity ReceiverLinearity { get; set; }

		public LegacySessionInstrumentSettingsCollectionEntity FirmwareFeatureVersions { get; set; }

		/// <summary>
		/// SectionMemory1 to SectionMemory6 map to six separate properties rather than an array,
		/// each with the shared collection shape.
		/// </summary>
		[XmlElement("SectionMemory1")]
		public LegacySessionInstrumentSettingsCollectionEntity Memory1 { get; set; }

		[XmlElement("SectionMemory2")]
		public LegacySessionInstrumentSettingsCollectionEntity Memory2 { get; set; }

		[XmlElement("SectionMemory3")]
		public LegacySessionInstrumentSettingsCollectionEntity Memory3 { get; set; }

		[XmlElement("SectionMemory4")]
		public LegacySessionInstrumentSettingsCollectionEntity Memory4 { get; set; }

		[XmlElement("SectionMemory5")]
		public LegacySessionInstrumentSettingsCollectionEntity Memory5 { get; set; }

		[XmlElement("SectionMemory6")]
		public LegacySessionInstrumentSettingsCollectionEntity Memory6 { get; set; }

		[XmlElement("SectionGlobalParameters_Digital")]
		public LegacySessionInstrumentSettingsCollectionEntity GlobalDigitalParameters { get; set; }

		[XmlElement("SectionEngineeringIdentityMDA")]
		public LegacySessionInstrumentSectionEngineeringIdentityMdaEntity EngineeringIdentityMda { get; set; }

		/// <summary>
		/// An empty wrapper, so any content of SectionLinkedMemories is dropped on read.
		/// </summary>
		[XmlElement("SectionLinkedMemories")]
		public LegacySessionInstrumentSectionLinkedMemoriesEntity LinkedMemories { get; set; }

		/// <summary>
		/// DataLog and ModelCurve hold their element text as a single string with no further
		/// parsing.
		/// </summary>
		[XmlElement("SectionDataLog")]
		public string DataLog { get; set; }

		[XmlElement("SectionModel")]
		public string ModelCurve { get; set; }

		public LegacySessionInstrumentSettingsCollectionEntity AutoAcclimatizationLog { get; set; }

		public LegacySessionInstrumentSectionIndicatorsEntity Indicators { get; set; }
	}
}
