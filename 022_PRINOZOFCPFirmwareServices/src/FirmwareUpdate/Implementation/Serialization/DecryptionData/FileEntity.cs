/*
 * XML attributes that describe one referenced file: a path relative to the data directory, and a
 * format name parsed as an enum by its consumer.
 */
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    public class FileEntity
    {
        [XmlAttribute]
        public string Path;

        [XmlAttribute]
        public string Format;
    }
}
