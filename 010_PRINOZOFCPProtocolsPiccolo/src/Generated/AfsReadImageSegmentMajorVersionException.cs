namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Serialization;

    /// <summary>
    /// Represents a device response exception for an AFSReadImageSegment.
    /// </summary>
    public class AfsReadImageSegmentMajorVersionException : PiccoloProtocolCommandException
    {
        /// <summary>
        /// Gets the major version returned by the DUT.
        /// </summary>
        public byte Major { get; }

        /// <summary>
        /// Creates a new <see cref="AfsReadImageSegmentMajorVersionException"/>.
        /// </summary>
        public AfsReadImageSegmentMajorVersionException(byte major)
            : base($"Unexpected Major version {major}", null)
        {
            // The unexpected major version is kept so callers can inspect the value the device
            // reported and not only read the message.
            Major = major;
        }
    }
}
