/*
 * Serializable form of one LizardBrain entry: the source versions it applies to, its start and
 * boot word addresses, its image files and a firmware configuration version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    [XmlType("LizardBrain")]
    public class EdfLizardBrainEntity
    {
        public List<FirmwareVersion> SourceVersions;

        public uint StartWordAddress;

        public uint BootWordAddress;

        /// <summary>
        /// The files appear as repeated ImageFile elements with no wrapper element, and
        /// RequiresAdcThreshCalculation is written as an attribute.
        /// </summary>
        [XmlElement("ImageFile")]
        public FirmwareImage.FirmwareImageFileEntity[] Files;

        public string FirmwareConfigurationVersion;
        [XmlAttribute]
        public bool RequiresAdcThreshCalculation;
    }
}
