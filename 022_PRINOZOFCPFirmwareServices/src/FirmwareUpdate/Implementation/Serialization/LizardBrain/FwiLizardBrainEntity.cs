/*
 * One LizardBrain entry in XML: the firmware versions it can be applied from and the image files
 * it carries, written as repeated File elements.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    [XmlType("LizardBrain")]
    public class FwiLizardBrainEntity
    {
        /// <summary>
        /// Starts empty, so an entry with no source versions yields no images in Denormalize.
        /// </summary>
        public List<FirmwareVersion> SourceVersions { get; set; } = new List<FirmwareVersion>();

        [XmlElement("File")]
        public FirmwareImageFileEntity[] Files { get; set; } = new FirmwareImageFileEntity[0];
    }
}
