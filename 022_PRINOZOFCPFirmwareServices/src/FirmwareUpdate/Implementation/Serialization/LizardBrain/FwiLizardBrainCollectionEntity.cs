/*
 * Holds the LizardBrain entries read from XML, with each entry's files written as repeated
 * LizardBrain elements, and flattens them into one firmware image per source version.
 */
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    [XmlType("LizardBrainCollection")]
    public class FwiLizardBrainCollectionEntity
    {
        [XmlElement("LizardBrain")]
        public FwiLizardBrainEntity[] LizardBrains { get; set; } = new FwiLizardBrainEntity[0];

        /// <summary>
        /// Each source version of each entry yields its own image, and all images from one entry
        /// share that entry's Files array. For example, entries with 3 and 1 source versions give 4
        /// images in input order, and an empty collection gives an empty list.
        /// </summary>
        public IReadOnlyList<FirmwareImageEntity> Denormalize()
        {
            var images = new List<FirmwareImageEntity>();

            foreach (var l in LizardBrains)
            {
                foreach (var s in l.SourceVersions)
                {
                    images.Add(new FirmwareImageEntity
                    {
                        Files = l.Files,
                        FirmwareVersion = s
                    });
                }
            }

            return images;
        }
    }
}
