using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="WriteParameterByIdCommand"/>.
    /// </summary>
    public interface IWriteParameterByIdCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates a command that writes a list of parameter values to parameters identified by their identifier.
        /// </summary>
        /// <param name="contextId">The identifier of the context containing the parameter to set.</param>
        /// <param name="parameterId">The identifier of the parameter to set.</param>
        /// <param name="isSigned">Determines if to use signedness on bits (default False)</param>
        /// <param name="floatConversion">Determines if to use encoding float conversion (default -1) - Pass 0 to opt out of using this.</param>
        /// <param name="parameterValue">The list of the parameter values to set the parameter to.</param>
        /// <returns>
        /// An <see cref="WriteParameterByIdCommand"/> instance that represents the command ready to be transmitted.
        /// </returns>
        IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, ushort parameterId, bool isSigned, int floatConversion, IReadOnlyCollection<byte> parameterValue);

        #region Try Methods

        /// <summary>
        /// Creates a command that writes a list of parameter values to parameters identified by their identifier.
        /// </summary>
        /// <param name="contextId">The identifier of the context containing the parameter to set.</param>
        /// <param name="parameterId">The identifier of the parameter to set.</param>
        /// <param name="isSigned">Determines if to use signedness on bits (default False)</param>
        /// <param name="floatConversion">Determines if to use encoding float conversion (default -1) - Pass 0 to opt out of using this.</param>
        /// <param name="parameterValue">The list of the parameter values to set the parameter to.</param>
        /// <returns>
        /// An <see cref="WriteParameterByIdCommand"/> instance that represents the command ready to be transmitted. No exception is thrown should the write capability is rejected.
        /// </returns>
        IPiccoloCommand<LpiErrorCode> CreateTryCommand(ushort contextId, ushort parameterId, bool isSigned, int floatConversion, IReadOnlyCollection<byte> parameterValue);

        #endregion Try Methods
    }
}
