/*
 * Declares how to get a Piccolo command that sends a reply to an authentication challenge. Its
 * response is typed as bool.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.AuthenticateV1 instead.")]
    public interface ISystemAuthenticateCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The reply bytes are passed as they are, and the contract does not check their length.
        /// </summary>
        IPiccoloCommand<bool> CreateCommand(byte[] responseToAuthenticationChallenge);
    }
}
