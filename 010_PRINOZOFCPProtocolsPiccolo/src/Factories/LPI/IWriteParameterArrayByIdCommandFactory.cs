using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="WriteParameterArrayByIdCommand"/>.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParameterArrayByIdV1 instead.")]
    public interface IWriteParameterArrayByIdCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Creates a command that writes a list of parameter values to parameters identified by their identifier.
        /// </summary>
        /// <param name="contextId">The identifier of the context containing the parameter to set.</param>
        /// <param name="parameterId">The identifier of the parameter to set.</param>
        /// <param name="elementIndex">The zero-based index of where the elements start</param>
        /// <param name="numberOfElements">The number of elements of the parameter to set (not all of the elements need to be set)</param>
        /// <param name="padWithZeros">If the flag is set to <c>true</c> then the provided element values are followed by zero-pad if there are any elements remaining in the parameter.</param>
        /// <param name="isSigned">Determines if to use signedness on bits (default False)</param>
        /// <param name="floatConversion">Determines if to use encoding float conversion (default -1) - Pass 0 to opt out of using this.</param>
        /// <param name="bitsPerElement">Determines how many bits the element values should be truncated to (default is -1) - Pass 0 to opt out of using this.</param>
        /// <param name="elementValues">The list of the element values as a 1D array but take its byte representation in C#.</param>
        /// <returns>
        /// An <see cref="WriteParameterArrayByIdCommand"/> instance that represents the command ready to be transmitted.
        /// </returns>
        IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort numberOfElements, bool padWithZeros, bool isSigned, int floatConversion, int bitsPerElement, IReadOnlyCollection<byte> elementValues);

        #region Try Methods

        /// <summary>
        /// Creates a command that writes a list of parameter values to parameters identified by their identifier; the parameter values are specified in a collection of bytes.
        /// </summary>
        /// <param name="contextId">The identifier of the context containing the parameter to set.</param>
        /// <param name="parameterId">The identifier of the parameter to set.</param>
        /// <param name="elementIndex">The zero-based index of where the elements start</param>
        /// <param name="numberOfElements">The number of elements of the parameter to set (not all of the elements need to be set)</param>
        /// <param name="padWithZeros">If the flag is set to <c>true</c> then the provided element values are followed by zero-pad if there are any elements remaining in the parameter.</param>
        /// <param name="isSigned">Determines if to use signedness on bits (default False)</param>
        /// <param name="floatConversion">Determines if to use encoding float conversion (default -1) - Pass 0 to opt out of using this.</param>
        /// <param name="bitsPerElement">Determines how many bits the element values should be truncated to (default is -1) - Pass 0 to opt out of using this.</param>
        /// <param name="elementValues">The list of the element values as a 1D array but take its byte representation in C#.</param>
        /// <returns>
        /// An <see cref="WriteParameterByIdCommand"/> instance that represents the command ready to be transmitted. No exception is thrown should the write capability is rejected.
        /// </returns>
        IPiccoloCommand<LpiErrorCode> CreateTryCommand(ushort contextId, ushort parameterId, ushort elementIndex, ushort numberOfElements, bool padWithZeros, bool isSigned, int floatConversion, int bitsPerElement, IReadOnlyCollection<byte> elementValues);

        #endregion Try Methods
    }
}
