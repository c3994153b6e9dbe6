using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// Piccolo Authentication service methods
  /// </summary>
  public interface IPiccoloAuthenticationService
  {
    /// <summary>
    /// Authenticate against a given secret key.
    /// </summary>
    /// <param name="secretKey">The 32-Bytes secret key to use for authentication</param>
    /// <returns>Nothing</returns>
    /// <exception cref="System.ArgumentNullException">Thrown when the provided secret key is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when the provided secret key is not the expected length</exception>
    Task AuthenticateAsync(byte[] secretKey);
  }
}
