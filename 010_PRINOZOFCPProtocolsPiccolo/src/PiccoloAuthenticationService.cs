/*
 * Authenticates against an aid with a challenge and response. The key must be exactly 32 bytes.
 * The service then fetches a challenge, computes the response with
 * SystemAuthenticateCommand.Encrypt and sends it back, and throws unless the aid answers Success.
 * The two injected commands are its only state. The steps must run in this order, because each
 * response is computed from the challenge just read.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// Authenticates an aid: reads its challenge, answers it with the response computed from the secret key.
  /// </summary>
  public class PiccoloAuthenticationService : IPiccoloAuthenticationService
  {
    private readonly ISysGetAuthenticationChallengeV1Command _getChallengeCommand;
    private readonly ISysAuthenticateV1Command _authenticateCommand;

    public PiccoloAuthenticationService(IPiccoloCommandProcessor commandProcessor, ISysGetAuthenticationChallengeV1Command getChallengeCommand,
      ISysAuthenticateV1Command authenticateCommand)
    {
      _getChallengeCommand = getChallengeCommand;
      _authenticateCommand = authenticateCommand;
    }

    /// <inheritdoc />
    public async Task AuthenticateAsync(byte[] secretKey)
    {
      // Both key checks run before any device traffic, so a bad key never causes a challenge
      // request.
      if (secretKey == null)
      {
        throw new ArgumentNullException(nameof(secretKey));
      }
      // Only exactly 32 bytes pass; a 16-byte key throws ArgumentException, and the message
      // reports the actual length.
      if (secretKey.Length != 32)
      {
        throw new ArgumentException(FormattableString.Invariant($"The secret key is {secretKey.Length} bytes. Expected 32 bytes."), nameof(secretKey));
      }

      // ConfigureAwait(false) lets the continuations run without the caller's synchronization
      // context.
      var challenge = await _getChallengeCommand.GetAuthenticationChallengeAsync().ConfigureAwait(false);
      // The response is computed locally from the fresh challenge and the key; the key itself is
      // never handed to either command.
      var response = SystemAuthenticateCommand.Encrypt(challenge, secretKey);
      // Any return code other than Success becomes an InvalidOperationException, whatever the
      // specific code was.
      if (await _authenticateCommand.AuthenticateAsync(response).ConfigureAwait(false) != AuthenticationReturnCodes.Success)
      {
        throw new InvalidOperationException("The hearing aid rejected an authentication attempt.");
      }
    }
  }
}
