namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using PRINOZO.Common.Parameters.MemoryModel;

    /// <summary>
    /// The SSI protocol extensions.
    /// </summary>
    public static class SsiProtocolExtensions
    {
        /// <summary>
        /// Determines whether a protocol has bluetooth capabilities based on its memory bank properties.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <returns>True if the protocol has bluetooth capabilities.</returns>
        public static bool IsBluetoothCapable(this IProtocol protocol)
        {
            // Bluetooth capability is inferred only from having a Bluetooth memory bank; either
            // bank type is enough.
            return protocol.MemoryBankProperties.ContainsKey(MemoryIdentifier.BluetoothEeprom)
                || protocol.MemoryBankProperties.ContainsKey(MemoryIdentifier.BluetoothLowEnergyNvm);
        }

        /// <summary>
        /// Check if a protocol has Near-Field Magnetic Induction capabilities.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <returns><c>true</c> if the protocol is NFMI capable; otherwise <c>false</c>.</returns>
        public static bool HasNearFieldMagneticInductionRadio(this IProtocol protocol)
        {
            // NFMI capability is inferred only from having an NfmiEeprom bank.
            return protocol.MemoryBankProperties.ContainsKey(MemoryIdentifier.NfmiEeprom);
        }
    }
}
