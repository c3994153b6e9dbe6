namespace ProFit.Framework.Communications
{
    /// <summary>
    /// NotConnected is 0, so an unset status reads as not connected. The two members below come
    /// after a disconnect and differ in whether reconnection is still being tried.
    /// </summary>
    public enum FittingConnectionStatus
    {
        NotConnected,
        Connected,
        ConnectedInFitting,
        /// <summary>
        /// The device was lost but reconnection may still bring it back, unlike
        /// PermanentlyDisconnected.
        /// </summary>
        DisconnectedRecoverable,

        /// <remarks>
        /// Used to silence the inflight reconnection process, which leaves an indefinitely
        /// disconnected audiogram fit in the last known state.
        /// </remarks>
        LiveDisconnectedMode,

        /// <remarks>
        /// This state occurs when a disconnected device has exhausted all reconnection attempts.
        /// In this state, the indefinitley disconnected audiogram fit is no longer updated in
        /// real time by in flight changes in the fitting.
        /// </remarks>
        PermanentlyDisconnected,

        // 065: its names for the fitting connection and live-disconnected mode; the demo, test, maybe-incompatible and silent states: values of their own
        FittingConnectionEstablished = ConnectedInFitting,
        LiveDisconnected = LiveDisconnectedMode,
        FittingConnectionEstablished_DemoFit = 9,
        FittingConnectionEstablished_TestFit,
        ReadyButMaybeIncompatible,
        Silent,

        // 052: members the MVC controllers and models name
        InFitting = ConnectedInFitting,
        Disconnected = PermanentlyDisconnected,
    }
}
