/*
 * Builds BLEPeripheral instances by passing the caller's address, disconnect callback, dongle
 * comms port, connection gate and serial straight to its constructors; one overload also passes
 * connection parameters.
 */
using System;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    /// <summary>
    /// Concrete factory class to produce BLEPeripherals for a given dongle
    /// </summary>
    public class BLEPeripheralFactory : IBLEPeripheralFactory
    {
        /// <summary>
        /// Each call creates a new peripheral; no instance is cached or reused.
        /// </summary>
        public IBLEPeripheral GetBLEPeripheral(BLE.GAP.IBLEAddr addr, IProgress<IDisconnectEvent> disconCb, Communication.Serial.NordicByteProtocol.INordicByteLayerComms comPort, IConnectionGate connectionGate, string serial)
        {
            return new BLEPeripheral(addr, disconCb, comPort, connectionGate, serial);
        }

        /// <summary>
        /// Use this overload to supply connection parameters; the other overload passes none.
        /// </summary>
        public IBLEPeripheral GetBLEPeripheral(IBLEAddr addr, IProgress<IDisconnectEvent> disconCb, Communication.Serial.NordicByteProtocol.INordicByteLayerComms comPort, IConnectionGate connectionGate, IGAPConnectionParameters connParams, string serial)
        {
            return new BLEPeripheral(addr, disconCb, comPort, connectionGate, connParams, serial);
        }
    }
}
