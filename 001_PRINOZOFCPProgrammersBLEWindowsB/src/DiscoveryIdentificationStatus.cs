namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// Status of a Bluetooth LE device, as reported by an advertisement or GATT services query.
/// </summary>
internal readonly record struct DiscoveryIdentificationStatus(
    bool IsPaired,
    bool IsZenrovioAid,
    string? OpaqueIdentifierIfPaired
);
