using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.GeneratedProtocolExtendedImplementations.Dfu.Commands
{
    /// <summary>
    /// Provides additional functionality on top of <see cref="IDfuGetStatusV1aResponse"/>.
    /// </summary>
    public static class DfuGetStatusV1aResponseExtensions
    {
        /// <summary>
        /// Helper to return if either of the lock gates are active, 
        /// </summary>
        /// <returns>true if either lock is active</returns>
        public static bool IsAgentBusy(this IDfuGetStatusV1aResponse status)
        {
            // Either flag alone means the agent is busy; only when both are clear is it idle.
            return status.ParcelWriteInProgress || status.RequestInProgress;
        }
    }
}
