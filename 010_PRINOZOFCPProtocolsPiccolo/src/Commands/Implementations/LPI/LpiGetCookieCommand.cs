using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Protocol class for the lpi get cookie command.
    /// </summary>
    /// <remarks>Use the new services. The name of the corresponding service can be obtained by removing "Command" from
    ///          the name of this class.</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCookieV1 instead.")]
    public class LpiGetCookieCommand : ILpiGetCookieCommand
    {
        #region IHasCommandCode, IHasCapabilityBit Properties

        /// <summary>
        /// These properties appear before the fields but read the factory lazily, so using them
        /// before injection fails with a null reference.
        /// </summary>
        public byte CommandCode => this._commandFactory.CommandCode;
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;
        #endregion
        #region Member Variables

        /// <summary>
        /// These fields are injected by the component framework; unlike the other classes, they are
        /// not readonly.
        /// </summary>
        [NeedsDependency]
        private IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency]
        private ILpiGetCookieCommandFactory _commandFactory;

        #endregion
        #region IPiccoloCommand methods

        /// <summary>
        /// Returns the aid's LPI cookie as an unsigned 32-bit value. The task is passed through
        /// unawaited, so errors appear when the caller awaits it.
        /// </summary>
        public Task<uint> GetCookieAsync()
        {
            var command = this._commandFactory.CreateCommand();
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
        #endregion
    }
}
