using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels
{
    /// <summary>
    /// Allows composition for package format version into types without inheritance.
    /// </summary>
    public sealed class HasPackageFormatVersion : IHasPackageFormatVersion
    {
        /// <inheritdoc/>
        public Version PackageFormatVersion { get;}

        /// <summary>
        /// Constructor of <see cref="HasPackageFormatVersion"/>.
        /// </summary>
        /// <param name="version">Package format version to be exposed in <see cref="PackageFormatVersion"/>.</param>
        public HasPackageFormatVersion(Version version)
        {
            // A null version is rejected here, so PackageFormatVersion is never null and ToString
            // below never dereferences null.
            PackageFormatVersion = version.ThrowIfNull(nameof(version));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return PackageFormatVersion.ToString();
        }
    }
}
