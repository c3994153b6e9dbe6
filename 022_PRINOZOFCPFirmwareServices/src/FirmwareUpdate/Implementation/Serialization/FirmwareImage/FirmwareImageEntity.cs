/*
 * XML-mapped description of a firmware image: its version, an optional boot byte address, and its
 * files. Each file has a path, a decryption flag, conditions and segments, and each segment maps a
 * source byte range in the file to a destination range.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System;
    using System.Xml.Serialization;
    using Common.Definition.FirmwareStructures;
    using FirmwareServices.FirmwareLoad;

    [XmlType("FirmwareImage")]
    public class FirmwareImageEntity
    {
        public FirmwareVersion FirmwareVersion;
        /// <summary>
        /// Null means the DE image sets no entry point.
        /// </summary>
        public Nullable<int>   BootByteAddress;
        [XmlElement("File")]
        public FirmwareImageFileEntity[] Files;
    }

    public class FirmwareImageFileEntity
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public bool RequiresDecryptionModule { get; set; }

        /// <summary>
        /// Starts empty, so an entity built in code has no conditions rather than null; the
        /// provider still guards against null.
        /// </summary>
        public Condition[] Conditions { get; set; } = new Condition[0];

        [XmlElement("Segment")]
        public FirmwareImageFileSegmentEntity[] DeSegments { get; set; } = new FirmwareImageFileSegmentEntity[0];
    }

    public class FirmwareImageFileSegmentEntity
    {
        [XmlAttribute]
        public int SourceByteAddress;
        [XmlAttribute]
        public int SourceByteCount;
        [XmlAttribute]
        public int DestinationByteAddress;
        [XmlAttribute]
        public int DestinationByteCount;
    }
}
