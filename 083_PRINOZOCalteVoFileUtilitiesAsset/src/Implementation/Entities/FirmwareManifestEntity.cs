namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    /// <summary>
    /// Entity For Firmware Manifest
    /// </summary>
    [XmlRootAttribute(ElementName = "package")]
    [ExcludeFromCodeCoverage] //not feasible to get coverage on property getter/setters
    public class FirmwareManifestEntity
    {
        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        [XmlAttributeAttribute("version")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the ssi application identifier.
        /// </summary>
        /// <value>
        /// The ssi application identifier.
        /// </value>
        [XmlElementAttribute("SSIApplicationID", IsNullable = true)]
        public int? SsiApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the firmware configuration identifier.
        /// </summary>
        /// <value>
        /// The firmware configuration identifier.
        /// </value>
        [XmlElementAttribute("fwconfigID")]
        public string FirmwareConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        [XmlElementAttribute("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the program.
        /// </summary>
        /// <value>
        /// The program.
        /// </value>
        [XmlElementAttribute("program")]
        public string Program { get; set; }

        /// <summary>
        /// Gets or sets the build identifier.
        /// </summary>
        /// <value>
        /// The build identifier.
        /// </value>
        [XmlElementAttribute("BuildID")]
        public string BuildId { get; set; }

        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>
        /// The name of the host.
        /// </value>
        [XmlElementAttribute("hostname")]
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        [XmlElementAttribute("time")]
        public string Time { get; set; }

        /// <summary>
        /// Gets or sets the tier.
        /// </summary>
        /// <value>
        /// The tier.
        /// </value>
        [XmlElementAttribute("tier")]
        public string Tier { get; set; }

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        /// <value>
        /// The folder.
        /// </value>
        [XmlElementAttribute("folder")]
        public FirmwareFolderEntity Folder { get; set; }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>
        /// The project.
        /// </value>
        [XmlElementAttribute("project")]
        public string Project { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This is null when the package element has no version attribute, so display code and
            // logging must tolerate a null string.
            return this.FirmwareVersion;
        }
    }

    /// <summary>
    /// Entity for Firmware Folder
    /// </summary>
    [XmlTypeAttribute("folder")]
    [ExcludeFromCodeCoverage] //not feasible to get coverage on property getter/setters
    public class FirmwareFolderEntity
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the sub folders.
        /// </summary>
        /// <value>
        /// The sub folders.
        /// </value>
        [XmlElementAttribute("folder")]
        public List<FirmwareFolderEntity> SubFolders { get; set; }

        /// <summary>
        /// Gets or sets the files.
        /// </summary>
        /// <value>
        /// The files.
        /// </value>
        [XmlElementAttribute("file")]
        public List<FirmwareFileEntity> Files { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Folders nest recursively through repeated folder elements, and this name identifies
            // each level. It is null when the name attribute is absent.
            return this.Name;
        }
    }

    /// <summary>
    /// Enity For Firmware File
    /// </summary>
    [XmlTypeAttribute("file")]
    [ExcludeFromCodeCoverage] //not feasible to get coverage on property getter/setters
    public class FirmwareFileEntity
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [XmlAttributeAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>
        /// The checksum.
        /// </value>
        [XmlAttributeAttribute("checksum")]
        public string Checksum { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This returns only the name. The checksum attribute is kept as raw text and is not
            // validated or parsed anywhere in these classes.
            return this.Name;
        }
    }
}
