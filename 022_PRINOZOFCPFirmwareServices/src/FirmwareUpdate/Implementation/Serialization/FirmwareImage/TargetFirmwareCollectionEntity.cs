/*
 * XML root that lists firmware image entries for target versions; the list starts empty, so it is
 * never null.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlType("TargetFirmwareCollection")]
    public class TargetFirmwareCollectionEntity
    {
        public List<FirmwareImageEntity> TargetFirmwareVersions { get; set; } = new List<FirmwareImageEntity>();
    }
}
