namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.Parameters.MemoryModel;

/// <summary>
/// The <see cref="ReadDeviceExceptionStatusCommandFactoryV2"/> class contains creates command objects
/// that represent the Read Device Exception Status V2.
/// </summary>
/// <seealso cref="ReadDeviceExceptionStatusCommandFactoryBase" />
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV2 instead.")]
public class ReadDeviceExceptionStatusCommandFactoryV2 : ReadDeviceExceptionStatusCommandFactoryBase, IReadDeviceExceptionStatusCommandFactoryV2
{
    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public override int CapabilityBitIndex => AddressRange.GetBitCount(3, 6);
}
