using PRINOZO.Common.Definition.FirmwareStructures;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths
{
    /// <summary>
    /// Maps to the XML element FirmwareUpdatePath.
    /// </summary>
    [XmlType("FirmwareUpdatePath")]
    public class FirmwareUpdatePathEntity
    {
        /// <summary>
        /// How urgently should the formware update be applied
        /// </summary>
        public PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.UpdatePaths.UpdateUrgency Urgency { get; set; }

        /// <summary>
        /// Key of the display text for this path.
        /// </summary>
        public string LabelStringKey { get; set; }

        /// <summary>
        /// The target version to be flashed to a device for it to be considered up-to-date
        /// </summary>
        public FirmwareVersion TargetVersion { get; set; }

        /// <summary>
        /// Bootloader version used with this path.
        /// </summary>
        public FirmwareVersion LizardBrainVersion { get; set; }

        /// <summary>
        /// All source versions from where an update can be applied
        /// </summary>
        public List<FirmwareVersion> SourceVersions { get; set; } = new List<FirmwareVersion>();
    }
}
