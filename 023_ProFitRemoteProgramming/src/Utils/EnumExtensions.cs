using System.Net;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming.Utils
{
    /// <summary>
    /// Enumerator Extensions class.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the display text for the <see cref="DatabaseEnvironment"/>.
        /// </summary>
        /// <param name="cloudDatabaseEnvironmentType">The cloud database environment type.</param>
        public static string GetDisplayText(this DatabaseEnvironment cloudDatabaseEnvironmentType)
        {
            // Unknown or newly added environments map to an empty display text rather than
            // throwing.
            switch (cloudDatabaseEnvironmentType)
            {
                case DatabaseEnvironment.NexusDev:
                    return "Engage Genesis - Development";
                case DatabaseEnvironment.NexusIntegration:
                    return "Engage Genesis - Integration";
                case DatabaseEnvironment.NexusQualityAssurance:
                    return "Engage Genesis - Quality Assurance";
                case DatabaseEnvironment.NexusStage:
                    return "Engage Genesis - Stage";
                case DatabaseEnvironment.NexusProduction:
                    return "Engage Genesis - Production";
                case DatabaseEnvironment.ChinaDev:
                    return "China - Development";
                case DatabaseEnvironment.ChinaIntegration:
                    return "China - Integration";
                case DatabaseEnvironment.ChinaStage:
                    return "China - Stage";
                case DatabaseEnvironment.ChinaProduction:
                    return "China - Production";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts an HttpStatusCode to a CloudServiceCallResult.
        /// </summary>
        /// <param name="httpStatusCode">The HttpStatusCode</param>
        /// <returns>CloudServiceCallResult.</returns>
        public static CloudServiceCallResult ToCloudServiceCallResult(this HttpStatusCode httpStatusCode)
        {
            // Only 200 counts as success; other 2xx codes such as 201 or 204 map to a
            // communications error.
            switch (httpStatusCode)
            {
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return CloudServiceCallResult.AuthorizationError;
                case HttpStatusCode.OK:
                    return CloudServiceCallResult.Success;
                default:
                    return CloudServiceCallResult.HttpCommunicationsError;
            }
        }

        /// <summary>
        /// Converts a CloudAuthenticationRefreshResult to a CloudServiceCallResult.
        /// </summary>
        /// <param name="authenticationRefreshResult">The authentication refresh result.</param>
        public static CloudServiceCallResult ToCloudServiceCallResult(this CloudAuthenticationRefreshResult authenticationRefreshResult)
        {
            // Any refresh result not listed here, including ones other than RefreshSuccessful,
            // maps to Success.
            switch (authenticationRefreshResult)
            {
                case CloudAuthenticationRefreshResult.CommunicationsError:
                    return CloudServiceCallResult.HttpCommunicationsError;
                case CloudAuthenticationRefreshResult.NotLoggedIn:
                case CloudAuthenticationRefreshResult.SubscriptionAlreadyInUse:
                    return CloudServiceCallResult.NotLoggedIn;
                default:
                    return CloudServiceCallResult.Success;
            }
        }

        /// <summary>
        /// Checks if the result is successful
        /// </summary>
        /// <param name="authenticationRefreshResult"></param>
        /// <returns></returns>
        public static bool IsSuccessful(this CloudAuthenticationRefreshResult authenticationRefreshResult)
        {
            return authenticationRefreshResult == CloudAuthenticationRefreshResult.RefreshSuccessful;
        }

        /// <summary>
        /// Checks if the result is successful
        /// </summary>
        /// <param name="callResult"></param>
        /// <returns></returns>
        public static bool IsSuccessful(this CloudServiceCallResult callResult)
        {
            return callResult == CloudServiceCallResult.Success;
        }

        /// <summary>
        /// Determines whether the remote session status equates to a remote session connection being created.
        /// </summary>
        public static bool IsSessionConnectionEstablished(this CloudRemoteSessionStatus remoteSessionStatus)
        {
            // Unlike IsInitiating, this excludes the Initiated and ConnectingToRemoteServer states
            // and includes Active.
            return remoteSessionStatus == CloudRemoteSessionStatus.WaitingForPatient
                   || remoteSessionStatus == CloudRemoteSessionStatus.ConnectingToHearingAids
                   || remoteSessionStatus == CloudRemoteSessionStatus.LoadingSession
                   || remoteSessionStatus == CloudRemoteSessionStatus.Active;
        }

        /// <summary>
        /// Determines whether the specified remote session status is active.
        /// </summary>
        public static bool IsActive(this CloudRemoteSessionStatus remoteSessionStatus)
        {
            return remoteSessionStatus == CloudRemoteSessionStatus.Active;
        }

        /// <summary>
        /// Determines whether the remote session was forcibly closed.
        /// </summary>
        public static bool IsForceClosed(this CloudRemoteSessionStatus remoteSessionStatus)
        {
            return remoteSessionStatus == CloudRemoteSessionStatus.ForceClosed;
        }

        /// <summary>
        /// Determines whether the specified remote session is initiating.
        /// </summary>
        public static bool IsInitiating(this CloudRemoteSessionStatus remoteSessionStatus)
        {
            return remoteSessionStatus == CloudRemoteSessionStatus.Initiated ||
                   remoteSessionStatus == CloudRemoteSessionStatus.ConnectingToRemoteServer ||
                   remoteSessionStatus == CloudRemoteSessionStatus.WaitingForPatient ||
                   remoteSessionStatus == CloudRemoteSessionStatus.ConnectingToHearingAids ||
                   remoteSessionStatus == CloudRemoteSessionStatus.LoadingSession;
        }
    }
}
