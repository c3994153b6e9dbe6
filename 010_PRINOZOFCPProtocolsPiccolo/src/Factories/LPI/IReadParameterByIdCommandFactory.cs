using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for read <see cref="IPiccoloCommand"/>s for reading parameters by identifier using their scalar format.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterById instead.")]
    public interface IReadParameterByIdCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        /// <summary>
        /// Create a command for reading a parameter by id returning the byte scalar value.
        /// </summary>
        IPiccoloCommand<byte> CreateReadParameterByIdAsByteCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create a command for reading a parameter by id returning the bool scalar value.
        /// </summary>
        IPiccoloCommand<bool> CreateReadParameterByIdAsBoolCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create a command for reading a parameter by id returning the int scalar value.
        /// </summary>
        IPiccoloCommand<int> CreateReadParameterByIdAsIntCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create a command for reading a parameter by id returning the double scalar value.
        /// </summary>
        IPiccoloCommand<double> CreateReadParameterByIdAsDoubleCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create a command for reading a parameter by id returning the DateTimeOffset scalar value.
        /// </summary>
        IPiccoloCommand<DateTimeOffset> CreateReadParameterByIdAsDateTimeOffsetCommand(ushort contextId, ushort parameterId);

        #region Try Methods

        /// <summary>
        /// Create a command for reading a parameter that may not exist, using its byte scalar representation.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, byte?)> CreateTryReadParameterAsByteCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create a command for reading a parameter that may not exist, using its bool scalar representation.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, bool?)> CreateTryReadParameterAsBoolCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create command for reading a parameter that may not exist, using its int scalar representation.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, int?)> CreateTryReadParameterAsIntCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create command for reading a parameter that may not exist, using its double scalar representation.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, double?)> CreateTryReadParameterAsDoubleCommand(ushort contextId, ushort parameterId);

        /// <summary>
        /// Create command for reading a parameter that may not exist, using its DateTimeOffset scalar representation.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, DateTimeOffset?)> CreateTryReadParameterAsDateTimeOffsetCommand(ushort contextId, ushort parameterId);

        #endregion Try Methods
    }
}
