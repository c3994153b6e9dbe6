/*
 * XML root that holds the repeated DecryptionData elements, with each element mapped to one entry.
 */
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.DecryptionData
{
    [PublicAPI]
    [XmlType("DecryptionDataCollection")]
    public class DecryptionDataCollectionEntity
    {
        [XmlElement("DecryptionData")]
        public DecryptionDataEntity[] DecryptionData;
    }
}
