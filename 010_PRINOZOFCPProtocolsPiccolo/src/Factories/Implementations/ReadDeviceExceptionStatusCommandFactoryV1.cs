namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.Parameters.MemoryModel;

/// <summary>
/// The <see cref="ReadDeviceExceptionStatusCommandFactoryV1"/> class contains creates command objects
/// that represent the Read Device Exception Status V1.
/// </summary>
/// <seealso cref="ReadDeviceExceptionStatusCommandFactoryBase" />
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV1 instead.")]
public class ReadDeviceExceptionStatusCommandFactoryV1 : ReadDeviceExceptionStatusCommandFactoryBase, IReadDeviceExceptionStatusCommandFactoryV1
{
    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public override int CapabilityBitIndex => AddressRange.GetBitCount(0, 7);
}
