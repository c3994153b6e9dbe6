/*
 * Reports a connection's encryption, authentication and bonding flags, plus the encryption key
 * size, as a wire structure.
 */
using System;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.SMP
{
    public interface IGAPSecurityState : IWireStructure
    {
        Boolean IsEncrypted { get; }
        Boolean IsAuthenticated { get; }
        Boolean IsBonded { get; }
        Int32 EncryptionKeySize { get; }
    }
}
