using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Factory that builds IProtocol objects over wired or Bluetooth connections. The synchronous
  /// CreateProtocol overloads are marked obsolete with error set to true, so any call site fails to
  /// compile; use CreateProtocolAsync or the builder from GetProtocolBuilder instead.
  /// </summary>
  public interface IFirmwareProtocolFactory
  {
    /// <summary>
    /// Identifies the target and returns an IProtocol object for it
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <param name="assemblyDirectoryOverride"> The directory of the PRINOZO.FCP.Protocols assemblies to be searched when use dynamic loading </param>
    /// <param name="logger"></param>
    /// <param name="directoryService"></param>
    /// <returns>null if the firmware identify command failed</returns>
    [Obsolete("This method will be removed in the future. Please use CreateProtocolAsync instead.", true)]
    IProtocol CreateProtocol(IDeviceConnection deviceConnection, string assemblyDirectoryOverride = null, ICategorizedLogger logger = null, IDirectoryService directoryService = null, HashSet<Type> availableSsiProtocols = null);

    /// <summary>
    /// Creates an IProtocol object with the application ID supplied
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <param name="applicationId"></param>
    /// <param name="assemblyDirectoryOverride"> The directory of the PRINOZO.FCP.Protocols assemblies to be searched when use dynamic loading </param>
    /// <param name="logger"></param>
    /// <param name="directoryService"></param>
    /// <returns>null if the firmware identify command failed</returns>
    [Obsolete("This method will be removed in the future. Please use CreateProtocolAsync instead.", true)]
    IProtocol CreateProtocol(IDeviceConnection deviceConnection, int applicationId, string assemblyDirectoryOverride = null, ICategorizedLogger logger = null, IDirectoryService directoryService = null, HashSet<Type> availableSsiProtocols = null);

    /// <summary>
    /// Creates an IProtocol asynchronously with the application ID supplied
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <param name="applicationId"></param>
    /// <param name="piccoloAccessPointGattCharacteristic"></param>
    /// <param name="resetPiccoloServices"></param>
    /// <param name="assemblyDirectoryOverride"> The directory of the PRINOZO.FCP.Protocols assemblies to be searched when use dynamic loading </param>
    /// <param name="logger"></param>
    /// <param name="directoryService"></param>
    /// <returns></returns>
    Task<IProtocol> CreateProtocolAsync(IDeviceConnection deviceConnection, int applicationId, Uuid piccoloAccessPointGattCharacteristic, bool resetPiccoloServices, string assemblyDirectoryOverride = null, ICategorizedLogger logger = null, IDirectoryService directoryService = null, HashSet<Type> availableSsiProtocols = null);

    /// <summary>
    /// Creates an IPicoloProtocol with the support version supplied
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <param name="applicationId"></param>
    /// <param name="protocolVersion"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IWiredDeviceConnection deviceConnection, int applicationId, Version protocolVersion = null, ICategorizedLogger logger = null);

    /// <summary>
    /// Creates an IPicoloProtocol with the support version supplied
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <param name="applicationId"></param>
    /// <param name="packetTransport"></param>
    /// <param name="resetPiccoloServices"></param>
    /// <param name="protocolVersion"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IBleDeviceConnection deviceConnection, int applicationId, IPacketTransport packetTransport, bool resetPiccoloServices, Version protocolVersion = null, ICategorizedLogger logger = null);

    /// <summary>
    /// Creates an IPicoloProtocol with the support version and specified GATT characteristic for the GATT transport supplied
    /// </summary>
    /// <param name="deviceConnection"></param>
    /// <param name="applicationId"></param>
    /// <param name="piccoloAccessPointGattCharacteristic"></param>
    /// <param name="resetPiccoloServices"></param>
    /// <param name="protocolVersion"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    Task<IPiccoloProtocol> CreatePiccoloProtocolAsync(IBleDeviceConnection deviceConnection, int applicationId, Uuid piccoloAccessPointGattCharacteristic, bool resetPiccoloServices, Version protocolVersion = null, ICategorizedLogger logger = null);

    /// <summary>
    /// Gets an IProtocolParametersBuilder
    /// </summary>
    /// <param name="logger"></param>
    /// <returns>An IProtocolParametersBuilder</returns>
    IProtocolParametersBuilder GetProtocolBuilder(ICategorizedLogger logger);
  }
}
