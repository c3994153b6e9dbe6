/*
 * Describes one remote BLE device seen through the dongle; it acts as device information, a GATT
 * discovery client and a connectable link at once. Read-only properties report addresses,
 * security, MTU, connection parameters, handle and signal strength. Async methods adjust the link,
 * bond, and read, write or subscribe to characteristics, many of them in overloads with and
 * without a cancellation token. A DeviceDisconnected event announces loss of the link.
 */
using System;
using System.Buffers;
using System.Threading;
using System.Threading.Tasks;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    public interface IBLEPeripheral : IBLEDeviceInformation, IGATTClientDiscovery, IConnectable
    {
        IBLEAddr    IdentityAddress { get;  }
        IBLEAddr    LastKnownAdvertisingAddress { get; }
        /// <summary>
        /// A SecurityFlags combination, so an encrypted and bonded link reads 3;
        /// EstablishSecurityWithPeripheral returns the same type.
        /// </summary>
        SecurityFlags SecurityState { get; }
        int MTU { get; }

        IGAPConnectionParameters ConnParams {
            get;
        }

        ushort ConnHandle { get;  }

        int RSSI { get; }
       #region Connection Maintenance

        Task UpdateConnectionParameters(IGAPConnectionParameters newParams, CancellationToken token = default);

        Task<int>  GetRSSI();
        Task<int>  GetRSSI(CancellationToken token);

        /// <summary>
        /// Returns the MTU as an int, the same type as the MTU property; maxWait is optional.
        /// </summary>
        Task<int>  ExchangeMTUWithPeripheral(TimeSpan? maxWait = null);
        Task<int>  ExchangeMTUWithPeripheral(CancellationToken token, TimeSpan? maxWait = null);

        Task SetPreferredPHYAndOptions(BLEGAPPHYMask txMask, BLEGAPPHYMask rxMask, BLEGAPLEPHYOptions phyOpts, TimeSpan? maxWait = null);
        Task SetPreferredPHYAndOptions(BLEGAPPHYMask txMask, BLEGAPPHYMask rxMask, BLEGAPLEPHYOptions phyOpts, CancellationToken token, TimeSpan? maxWait = null);

        /// <summary>
        /// octets and time are both ushort, so each is limited to 0 through 65535.
        /// </summary>
        Task SetConnDataLength(ushort octets, ushort time, TimeSpan? maxWait = null);
        Task SetConnDataLength(ushort octets, ushort time, CancellationToken token, TimeSpan? maxWait = null);

        #endregion

        #region Bonding
        Task<SecurityFlags> EstablishSecurityWithPeripheral();
        Task<SecurityFlags> EstablishSecurityWithPeripheral(CancellationToken token);
        Task<IBLEAddr> ClearBondKeysAndGetMostRecentRandomAddressIfAvailableAsync();
        
        #endregion

        #region GATT Client

        /// <summary>
        /// The two booleans give four combinations, matching the four CCCDValues from Off (both
        /// false) to NotifyAndIndicate (both true).
        /// </summary>
        Task SubscribeToNotifications(IGATTCharacteristic characteristic, bool enableIndications, bool enableNotifications, Action<ICharacteristicNotification> reporter, CancellationToken token);
        Task UnsubscribeToNotifications(IGATTCharacteristic characteristic, CancellationToken token);

        /// <summary>
        /// respRequired chooses between a write that awaits a response and one that does not; the
        /// payload is read-only memory.
        /// </summary>
        Task WriteCharacteristic(bool respRequired, IGATTCharacteristic characteristicHandle, ReadOnlyMemory<byte> buf);
        Task WriteCharacteristic(bool respRequired, IGATTCharacteristic characteristicHandle, ReadOnlyMemory<byte> buf, CancellationToken token);

        Task WriteAttributesEx(bool respRequired, Memory<IATTAttribute> attrs, CancellationToken token);

        Task<Memory<byte>> ReadCharacteristic(IGATTCharacteristic attrHandle);
        Task<Memory<byte>> ReadCharacteristic(IGATTCharacteristic attrHandle, CancellationToken token);

        /// <summary>
        /// The offset is a UInt16, so reading can start anywhere from byte 0 to 65535 of the value.
        /// </summary>
        Task<Memory<byte>> ReadLongCharacteristicValue(IGATTCharacteristic attrHandle, UInt16 offset);
        Task<Memory<byte>> ReadLongCharacteristicValue(IGATTCharacteristic attrHandle, UInt16 offset, CancellationToken token);

        /// <summary>
        /// Searches the handle range from startHandle to endHandle for an attribute with the given
        /// UUID; both bounds are ushort.
        /// </summary>
        Task<Memory<byte>> ReadCharacteristicUUID(ushort startHandle, ushort endHandle, IUUID uuid);
        Task<Memory<byte>> ReadCharacteristicUUID(ushort startHandle, ushort endHandle, IUUID uuid, CancellationToken token);

        #endregion

        Task<IConnectionStatus> GetConnectionHandleAndStateAsync(CancellationToken token = new CancellationToken());
        Task<IPeripheralSecretStore> GetPeripheralKeysIfPresentAsync(CancellationToken token = new CancellationToken());

        Task DisconnectAndClearBondKeysByPeripheralAddressIfPresentAsync();

        event EventHandler<IDisconnectEvent> DeviceDisconnected;
    }
}
