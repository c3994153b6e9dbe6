namespace ProFit.Framework.Communications
{
    /// <remarks>
    /// Not to be confused with CommunicationsState, this is used to describe the state of 
    /// an individual aid in a session from the perspective of the fitting system.
    /// </remarks>
    public enum HearingAidInitializationState
    {
        /// <summary>
        /// NotInitialized is 0, the state before any attempt. Only Completed allows the aid into
        /// fitting; the failure states and Removed do not.
        /// </summary>
        NotInitialized,
        InProgress,

        // the firmware control was unable to be created for some reason
        FwControlCreationFailed,

        // The initialization process was canceled. This could be due to a failure (i.e. MHAC/FWControl creation, etc),
        // or a user cancel action.
        // In this case, the aid should *not* be allowed into it's fitting, the user must
        // re-run the connect process for that aid. 
        // Can be intermediate (cleaned up by subsequent success) or final state.
        InitializationAborted,

        // MHAC init failed
        MhacCreationFailed,
    
        // User inserted pair wrong way.
        IncorrectSessionSide,

        // Initialization completed.
        Completed,

        // Hearing aid was removed. Initialization may or may not ever have been done.
        Removed,

        // 042 StartFittingStateMachine: a completed start is a success; the failure that restarts the fitting with the sides swapped is the wrong session side
        Success = Completed,
        InitializationFailed = IncorrectSessionSide,
    }
}
