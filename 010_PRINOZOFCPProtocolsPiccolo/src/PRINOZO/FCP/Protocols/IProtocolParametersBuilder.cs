using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Defines a factory class for building Protocol and/or Piccolo Protocol parameters
  /// </summary>
  public interface IProtocolParametersBuilder
  {
    /// <summary>
    /// Gets an ISsiProtocolParameterBuilder to configure the Ssi protocol
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <returns>An ISsiProtocolParameterBuilder</returns>
    ISsiProtocolParametersBuilder ForSsi(IDeviceConnection deviceConnection);

    /// <summary>
    /// Gets an IPiccoloProtocolParameterBuilder to configure the Piccolo protocol with a wired connection
    /// </summary>
    /// <param name="wiredDeviceConnection"></param>
    /// <returns>An IPiccoloProtocolParameterBuilder</returns>
    IPiccoloProtocolParametersBuilder ForPiccoloWired(IWiredDeviceConnection wiredDeviceConnection,
        bool resetPiccoloServices);

    /// <summary>
    /// Gets an IPiccoloProtocolParameterBuilder to configure the Piccolo protocol with a Bluetooth connection with PacketTransport
    /// </summary>
    /// <param name="bleDeviceConnection"></param>
    /// <param name="packetTransport"></param>
    /// <returns>An IPiccoloProtocolParameterBuilder</returns>
    IPiccoloProtocolParametersBuilder ForPiccoloBleWithPacketTransport(IBleDeviceConnection bleDeviceConnection,
        IPacketTransport packetTransport, bool resetPiccoloServices);

    /// <summary>
    /// Gets an IPiccoloProtocolParameterBuilder to configure the Piccolo protocol with a Bluetooth connection with Gatt characteristic
    /// </summary>
    /// <param name="bleDeviceConnection"></param>
    /// <param name="piccoloAccessPointGattCharacteristic"></param>
    /// <returns>An IPiccoloProtocolParameterBuilder</returns>
    IPiccoloProtocolParametersBuilder ForPiccoloBleWithGattCharacteristic( IBleDeviceConnection bleDeviceConnection, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid piccoloAccessPointGattCharacteristic, bool resetPiccoloServices );
  }
}
