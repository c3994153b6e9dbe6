/*
 * Gives each single sign-on outcome its redirect path.
 */
namespace ProFit.RemoteProgramming.Models
{
    public interface IGallaVikSSOResponse
    {
        string GetRedirectUrl();
    }
}
