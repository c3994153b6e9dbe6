namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// The scatternet states a hearing aid accepts; the value is written to the device as one byte.
    /// </summary>
    public enum ScatternetState : byte
    {
        Disable = 0,
        EnableInBondableMode = 1,
        EnableInNonBondableMode = 2,
        DisableAndRetainExistingE2EConnections = 3,

        Disabled = Disable,
        Scanner = Disable,
        Enabled = EnableInBondableMode,
        TemporarilyDisabled = DisableAndRetainExistingE2EConnections,
        E2eEnabled = DisableAndRetainExistingE2EConnections,

        // 054 (LE audio device service): pairing mode, the bondable state.
        EnabledAndDiscoverable = EnableInBondableMode,

        // 065: the audio streaming demo's master and mobile states
        MASTER = 4,
        MOBILE = 5,

        // 096 wireless configuration: the state the LE audio accessory view sets after pairing
        ConnectionAttempts = 6,
    }
}
