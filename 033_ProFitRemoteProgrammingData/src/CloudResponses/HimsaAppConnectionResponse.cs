using System.Collections.Generic;

namespace ProFit.RemoteProgramming.Data.CloudResponses
{
    /// <summary>
    /// Connection state and any missing permissions after the app connection is set up.
    /// </summary>
    public class HimsaAppConnectionResponse
    {
        /// <summary>
        /// InvalidStatus is first, so it is also the default value, 0.
        /// </summary>
        public enum HimsaAppConnectionStatusMessage
        { 
            InvalidStatus,
            NotConnected,
            PendingAppConnection,
            PendingMigration,
            Connected,
            Disconnected,
            // 023 (h042): the statuses the sign-in service handles (read by name from the service's answer)
            DatabaseMigrationComplete,
            ConnectionRemoved,
            DatabaseMigrationInProgress,
            DatabaseMigrationScheduled,
            Error
        }
        /// <summary>
        /// Response when HIMSA transfer is completed.
        /// </summary>
        /// <param name="missingPermissions">Missing permission strings.</param>
        /// <param name="himsaConnectionStatus">Current status of connection.</param>
        /// <param name="error">Enum error string.</param>
        /// <param name="message">Response message content.</param>
        public HimsaAppConnectionResponse(IEnumerable<string> missingPermissions, string himsaConnectionStatus, string error, string message)
        {
            MissingPermissions = missingPermissions;
            Error = error;
            Message = message;
            // Enum.TryParse is case-sensitive here; numeric strings parse too, even ones that
            // match no member.
            if(HimsaAppConnectionStatusMessage.TryParse(himsaConnectionStatus, out HimsaAppConnectionStatusMessage statusMessage))
            {
                HimsaAppConnectionStatus = statusMessage;
            }
            else
            {
                // A null or unrecognized status falls back to InvalidStatus instead of throwing.
                HimsaAppConnectionStatus = HimsaAppConnectionStatusMessage.InvalidStatus;
            }
        }

        public IEnumerable<string> MissingPermissions { get; set; }

        public string Error { get; set; }

        public string Message { get; set; }

        public HimsaAppConnectionStatusMessage HimsaAppConnectionStatus { get; set; }
    }
}
