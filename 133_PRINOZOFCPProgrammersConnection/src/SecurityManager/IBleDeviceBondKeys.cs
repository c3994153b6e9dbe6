using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// The keys a BLE peripheral handed over when it bonded.
    /// </summary>
    public interface IBleDeviceBondKeys
    {
        IReadOnlyCollection<byte> ConnectionSignatureResolvingKey { get; }

        IReadOnlyCollection<byte> LongTermKey { get; }

        ushort? EncryptedDiversifier { get; }

        IReadOnlyCollection<byte> RandomValue { get; }

        bool IsLESecureConnection { get; }
    }
}
