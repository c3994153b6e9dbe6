namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// Selects which identifier filter discovery applies. The whitelist options keep only devices
    /// that match, and the blacklist options drop devices that match. The key-based options suit
    /// bonded devices, whose addresses can only be resolved through an identity resolving key. The
    /// opaque-identifier options suit unbonded devices. NoIdentifierFiltering leaves only service
    /// UUID filtering, for a programmer that advertises a random address and has no resolving key
    /// hash. The numbers are explicit, so they should stay fixed if values are stored.
    /// </summary>
    public enum BleIdentifierFilterOption
    {
        /// <summary>
        /// Options to select when wanting only Bluetooth devices whose advertising
        /// address matches the identity addresses in the device discovery settings
        /// whitelist.
        /// </summary>
        DiscoverWhitelistedDeviceAddresses = 0,

        /// <summary>
        /// Ignore any Bluetooth devices whose advertising or opaque identifiers match
        /// the identity addresses in the device discovery settings blacklist.
        /// </summary>
        FilterBlacklistedDeviceAddresses = 1,

        /// <summary>
        /// Include devices that are bonded (identity resolving key filters are
        /// available from the security manager). The devices identity resolving
        /// key must match one of the identity resolving keys in the whitelist and can
        /// correspond to any of the device's (possibly multiple) identity addresses.
        /// </summary>
        DiscoverWhitelistedDevicesByIdentityResolvingKey = 2,

        /// <summary>
        /// Ignore devices that are bonded (identity resolving key filters are
        /// available from the security manager). The devices identity resolving
        /// key must match one of the identity resolving keys in the whitelist and can
        /// correspond to any of the device's (possibly multiple) identity addresses.
        /// </summary>
        FilterBlacklistedDevicesByIdentityResolvingKey = 3,

        /// <summary>
        /// Filter for devices that are advertising an opaque identifier that is equal
        /// to its identity address filter criteria. Typically used for devices that
        /// are unbonded.
        /// </summary>
        DiscoverWhitelistedDevicesByOpaqueDeviceIdentifier = 4,

        /// <summary>
        /// Filter to exclude devices that are advertising an opaque identifier that is
        /// equal to its identity address filter criteria. Typically used for devices
        /// that are unbonded.
        /// </summary>
        FilterBlacklistedDevicesByOpaqueIdentifier = 5,

        /// <summary>
        /// This option turns off identifier filtering at the device discovery level.
        /// This is only really intended for identifying a bonded wireless programmer
        /// with device discovery, which may have a randomly generated opaque address,
        /// plus an identity resolving key already stored in the main programmer
        /// connection associated with it.
        /// There's no identity resolving key hash with a wireless programmer advertising
        /// itself, and the binding tokens are already persisted and stored in a device
        /// discovery settings white list anyway, in the event that this advertisement
        /// was for a wireless programmer that was handling a provisioning app.
        /// So for that scenario, there are no filters to use, other than service UUID
        /// filtering, which is already checked by default.
        /// </summary>
        NoIdentifierFiltering = 6,

        // The filter for aids in firmware update mode that the BLE discovery worker (111) names.
        FilterDeviceIsInUpdateMode_OverridesAddressAndIdentityFilters = 7,
    }
}
