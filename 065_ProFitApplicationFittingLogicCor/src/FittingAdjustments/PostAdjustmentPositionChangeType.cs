namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{    
    /// <summary>
    /// An enumeration of post adjustment position change update types
    /// </summary>
    public enum PostAdjustmentPositionChangeType
    {
        /// <summary>
        /// Data that needs to be cleared in the Cap Switch Settings screen if this adjustment position is changed.
        /// </summary>
        CapSwitchSettings,

        /// <summary>
        /// Data that needs to be cleared in the Push Button Settings screen if this adjustment position is changed.
        /// </summary>
        PushButtonSettings
    }
}
