/*
 * Reports whether a connection is encrypted, authenticated and bonded, plus its key size, as a
 * wire structure.
 */
using System;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    public interface IBLEGAPSecState : IWireStructure
    {
        Boolean Encrypted { get; }
        Boolean Authenticated { get; }
        Boolean Bonded { get; }
        UInt16 KeySize { get; }
    }
}
