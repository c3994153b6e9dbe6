namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// Represents an enumeration of the assigned numbers for Bluetooth advertising
    /// data that was received legacy or extended advertisements on Bluetooth v5x
    /// compliant devices.
    /// </summary>
#pragma warning disable 1591 // missing XML comment
    // The names of advertising data types is defined by the Bluetooth SIG, we wouldn't
    // want to decorate them with XML documentation comments since they're already
    // defined by the Bluetooth Spec.
    public enum AdvertisingDataType : byte
    {
        /// <summary>
        /// None (zero) is not a Bluetooth type. It serves as the default for "no type".
        /// </summary>
        None = 0,
        /// <summary>
        /// The values are Bluetooth-assigned byte codes and must not be renumbered, because
        /// incoming advertisements are matched against them.
        /// </summary>
        Flags = 0x01,
        IncompleteUuid16 = 0x02,
        CompleteUuid16 = 0x03,
        IncompleteUuid32 = 0x04,
        CompleteUuid32 = 0x05,
        IncompleteUuid128 = 0x06,
        CompleteUuid128 = 0x07,
        ShortenedLocalName = 0x08,
        CompleteLocalName = 0x09,
        TxPowerLevel = 0x0A,
        DeviceClass = 0x0D,
        SimplePairingHash = 0x0E, // Used in legacy advertisements only
        SimplePairingRandomizer = 0x0F, // Used in legacy advertisements only
        SecurityManagerTKValue = 0x10,
        SecurityManagerOobFlags = 0x11,
        SlaveConnectionInterval = 0x12,
        ServiceSolicitationUuid16 = 0x14,
        ServiceSolicitationUuid128 = 0x15,
        ServiceData16 = 0x16,
        PublicTargetAddress = 0x17,
        RandomTargetAddress = 0x18,
        Appearance = 0x19,
        AdvertisingInterval = 0x1A,
        BLEDeviceAddress = 0x1B,
        BLERole = 0x1C,
        SimplePairingHash256 = 0x1D,
        SimplePairingRandomizer256 = 0x1E,
        ServiceSolucicationUuids32 = 0x1F,
        ServiceData32 = 0x20,
        ServiceData128 = 0x21,
        BLESecureConnectionsConfirmationValue = 0x22,
        BLESecureConnectionRandomValue = 0x23,
        URI = 0x24,
        IndoorPositioning = 0x25,
        TransportDiscoveryData = 0x26,
        BLESupportedFeatures = 0x27,
        ChannelMapUpdateIndication = 0x28,
        PB_ADV = 0x29,
        MeshMessages = 0x2A,
        MeshBeacon = 0x2B,
        Infomation3D = 0x3D,
        /// <summary>
        /// 0xFF data begins with the two-byte company ID, and the parsing helpers read that ID.
        /// </summary>
        ManufacturerSpecificData = 0xFF
    }
#pragma warning restore 1591 // restore missing XML comment warning.
}
