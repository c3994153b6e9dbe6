/*
 * Outcome of a cloud call; Undefined is the default value, zero.
 */
namespace ProFit.RemoteProgramming.Enums
{
    public enum CloudServiceCallResult
    {
        Undefined,
        HttpCommunicationsError,
        AuthorizationError,
        NotLoggedIn,
        ActionNoLongerValid,
        Success
    }
}
