/*
 * Signs in through one more single sign-on provider, asynchronously and cancellably, and signs out
 * synchronously.
 */
namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudGallaVikSSOService
    {
        Task GallaVikSignInAsync(CancellationToken cancellationToken);

        void GallaVikSignOut();
    }
}
