using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Firmware Update Manifest metadata
    /// </summary>
    public class ManifestAfsFileMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManifestAfsFileMetadata"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="version">The version.</param>
        /// <param name="length">The length.</param>
        /// <param name="canBePreserved">Whether the file can be preserved.</param>
        public ManifestAfsFileMetadata(string fileName, int id, FileTypeIds fileType, Version version, int length, bool canBePreserved)
        {
            // A null or empty file name is rejected here, so FileName is never null or empty
            // afterwards.
            FileName = fileName.ThrowIfNullOrEmpty(nameof(fileName));
            // Id, type, length and the preserve flag are stored as given; no range check is made,
            // so a zero or negative length is accepted.
            Id = id;
            FileType = fileType;
            // The version reference is stored without copying. Version is immutable, so sharing it
            // with the caller cannot change this metadata later.
            FileFormatVersion = version.ThrowIfNull(nameof(version));
            Length = length;
            CanBePreserved = canBePreserved;
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; }

        /// <summary>
        /// Gets the type of the file.
        /// </summary>
        /// <value>The type of the file.</value>
        public FileTypeIds FileType { get; }

        /// <summary>
        /// Gets the file format version.
        /// </summary>
        /// <value>The file format version.</value>
        public Version FileFormatVersion { get; }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length { get; }

        /// <summary>
        /// Gets a value indicating whether [can be preserved].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [can be preserved]; otherwise, <c>false</c>.
        /// </value>
        public bool CanBePreserved { get; }
    }
}
