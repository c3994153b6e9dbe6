namespace PRINOZO.FCP.Programmers.Connection;

/// <summary>
/// A connection to a hearing aid on one channel of a wired programmer.
/// </summary>
public interface IWiredDeviceConnection : IDeviceConnection, IDeviceSendReceiveConnection, IConnectionMaximumMessageLengthTrait
{
}
