/*
 * Sends a single 32-bit cookie value to the device. The factory wraps the value in a command and
 * the command processor executes it. The command code and capability bit are forwarded from the
 * same factory, and both injected fields must be filled by the component framework before use.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of ILpiSetCookieCommand.
    /// </summary>
    /// <see cref="ILpiSetCookieCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCookieV1 instead.")]
    public class LpiSetCookieCommand : ILpiSetCookieCommand
    {
        #region Dependencies

        /// <summary>
        /// Shared executor for the commands built by the factory.
        /// </summary>
        [NeedsDependency]
        private IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private ILpiSetCookieCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        /// <summary>
        /// Delegates to the factory so the advertised code matches the built command.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiSetCookieCommand Members

        /// <summary>
        /// Sets the cookie.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        /// <returns>A <see cref="Task"/>.</returns>
        public Task SetCookieAsync(uint cookie)
        {
            // Any uint, zero included, is passed unchanged to the factory; no check is made here.
            var command = _commandFactory.CreateCommand(cookie);
            // The processor's task is returned directly rather than awaited, so failures surface
            // only when the caller awaits it.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        #endregion ILpiSetCookieCommand Members
    }
}
