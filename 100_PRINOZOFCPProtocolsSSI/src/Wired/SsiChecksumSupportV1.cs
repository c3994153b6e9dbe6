namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.FCP.Protocols.Commands;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

    /// <summary>
    /// Provides an implementation of <see cref="ISupportSsiChecksum"/> that relies on <see cref="IGetCapabilitiesCommand"/>.
    /// </summary>
    public class SsiChecksumSupportV1 : ISupportSsiChecksum
    {
        [NeedsDependency]
        private readonly IGetCapabilitiesCommand _getCapabilitiesCommand;

        /// <summary>
        /// Null means the device has not been asked yet; once set, the answer is cached for the
        /// life of this instance.
        /// </summary>
        private bool? _isSupported;

        /// <summary>Gets a value whether SSI CHECKSUM  and READ_WRITE_CHECKSUM2 commands are supported by the protocol.</summary>
        /// <value>Value whether SSI CHECKSUM  and READ_WRITE_CHECKSUM2 commands are supported by the protocol.</value>
        public bool IsSsiChecksumSupported
        {
            get
            {
                if (!this._isSupported.HasValue)
                {
                    var capabilities = this._getCapabilitiesCommand.GetCapabilities();

                    // A null result returns false without caching, so the next read asks the
                    // device again.
                    if (capabilities == null)
                    {
                        return false;
                    }

                    this._isSupported = this.GetIsChecksumSupported(capabilities);
                }

                return this._isSupported.Value;
            }
        }

        /// <summary>
        /// Determines whether checksum is supported based on the capabilities.
        /// </summary>
        /// <param name="capabilities">The device capabilities.</param>
        /// <returns>
        ///   <c>true</c> if [this instance is checksum supported]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool GetIsChecksumSupported(HashSet<Capability> capabilities)
        {
            // Both checksum capabilities are required; if the device reports only one of them,
            // support is false.
            return capabilities.Contains(Capability.ReadWriteChecksum) && capabilities.Contains(Capability.ReadWriteChecksum2);
        }
    }
}
