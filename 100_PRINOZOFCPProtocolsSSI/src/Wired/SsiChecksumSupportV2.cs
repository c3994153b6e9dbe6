namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

    /// <summary>
    /// Provides an implementation of <see cref="ISupportSsiChecksum"/> that relies on <see cref="IGetCapabilitiesCommand"/>.
    /// </summary>
    public class SsiChecksumSupportV2 : SsiChecksumSupportV1
    {
        /// <summary>
        /// Determines whether checksum is supported based on the capabilities.
        /// </summary>
        /// <param name="capabilities">The device capabilities.</param>
        /// <returns>
        /// <c>true</c> if [this instance is checksum supported]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool GetIsChecksumSupported(HashSet<Capability> capabilities)
        {
            // Only ReadWriteChecksum is needed; ReadWriteChecksum2 is not checked in this version.
            return capabilities.Contains(Capability.ReadWriteChecksum);
        }
    }
}
