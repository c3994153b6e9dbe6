using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    /*
     * The purpose of the system command SYSTEM_COMMAND_GET_AUTHENTICATION_CHALLENGE_V1
     * is to get an 8 byte buffer containing information to be sent to the Smart Hub and pass
     * back the result using the <code>SYSTEM_COMMAND_AUTHENTICATE_PROGRAMMING_MODE</code> command. 
     */
    public interface ISystemGetAuthenticationChallengeCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Returns the raw challenge bytes from the device. Unlike its neighbours, this contract is
        /// not marked obsolete.
        /// </summary>
        IPiccoloCommand<byte[]> CreateCommand();
    }
}
