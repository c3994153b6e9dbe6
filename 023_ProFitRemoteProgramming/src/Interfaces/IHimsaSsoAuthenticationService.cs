/*
 * Authorizes a second single sign-on with cancellation, refreshes its access token from a refresh
 * token and an e-mail, and signs out.
 */
using ProFit.RemoteProgramming.Data.CloudResponses;

namespace ProFit.RemoteProgramming.Interfaces;

public interface IHimsaSsoAuthenticationService
{
    Task<HimsaLoginResponse> AuthorizeHimsaSingleSignOnAsync(CancellationToken token);
    Task<AuthenticateUserResponse> RefreshHimsaAccessTokenAsync(string refreshToken, string email);
    void SignOutOfHimsa();
}
