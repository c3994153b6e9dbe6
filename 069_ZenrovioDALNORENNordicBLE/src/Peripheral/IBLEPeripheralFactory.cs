/*
 * Builds an IBLEPeripheral from an address, a disconnect progress sink, the comms layer, the
 * shared connection gate and a serial string. One overload also takes initial connection
 * parameters.
 */
using System;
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
    public interface IBLEPeripheralFactory
    {
        IBLEPeripheral GetBLEPeripheral(IBLEAddr addr, IProgress<IDisconnectEvent> disconCb, INordicByteLayerComms comPort, IConnectionGate connectionGate, string serial);
        /// <summary>
        /// Same as the shorter overload plus connection parameters, with serial moved to the last
        /// position after them.
        /// </summary>
        IBLEPeripheral GetBLEPeripheral(IBLEAddr addr, IProgress<IDisconnectEvent> disconCb, INordicByteLayerComms comPort, IConnectionGate connectionGate, IGAPConnectionParameters connParams,
                                                    string serial);
    }
}
