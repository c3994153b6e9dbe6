/*
 * XML shape of one decryption entry: the firmware versions it covers, its module file, its
 * metadata file and its key pointers.
 */
using System.Xml.Serialization;
using PRINOZO.Common.Definition.FirmwareStructures;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    public class DecryptionDataEntity
    {
        [XmlElement("FirmwareVersion")]
        public FirmwareVersion[] FirmwareVersions;

        public FileEntity DecryptionModule;

        public FileEntity FirmwareMetadata;

        public KeyPointer[] KeyPointers;
    }
}
