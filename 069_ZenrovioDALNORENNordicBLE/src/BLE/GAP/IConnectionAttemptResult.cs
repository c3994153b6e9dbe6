/*
 * Carries the outcome of a connection attempt as a wire structure: a signed status code and the
 * resulting connection handle.
 */
using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    public interface IConnectionAttemptResult : IWireStructure
    {
        Int32 Status { get; }
        UInt16 Connhandle { get; }
    }
}
