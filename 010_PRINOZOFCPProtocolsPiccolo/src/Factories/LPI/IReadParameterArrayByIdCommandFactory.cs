using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for read <see cref="IPiccoloCommand"/>s for reading parameters by identifier using their array format.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterArrayById instead.")]
    public interface IReadParameterArrayByIdCommandFactory : IHasCapabilityBit, IHasCommandCode
    {
        /// <summary>
        /// Creates a command for reading a parameter by identifier as array of bytes.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// </summary>
        IPiccoloCommand<byte[]> CreateReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier as array of bool.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// </summary>
        IPiccoloCommand<bool[]> CreateReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier as array of int.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// </summary>
        IPiccoloCommand<int[]> CreateReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier as array of double.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// </summary>
        IPiccoloCommand<double[]> CreateReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier as array of DateTime.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// </summary>
        IPiccoloCommand<DateTimeOffset[]> CreateReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier as string.
        /// </summary>
        IPiccoloCommand<string> CreateReadParameterByIdAsStringCommand(ushort contextId, ushort parameterId);

        #region Try Methods

        /// <summary>
        /// Creates a command for reading a parameter by identifier in array format that may not exist.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// Arrays are expected to be of byte values.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, byte[])> CreateTryReadParameterByIdAsByteArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier in array format that may not exist.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// Arrays are expected to be of bool values.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, bool[])> CreateTryReadParameterByIdAsBoolArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier in array format that may not exist.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// Arrays are expected to be of int values.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, int[])> CreateTryReadParameterByIdAsIntArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier in array format that may not exist.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// Arrays are expected to be of double values.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, double[])> CreateTryReadParameterByIdAsDoubleArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier in array format that may not exist.
        /// You can read a subranges by specifying the starting element index (default 0) and element count.
        /// Arrays are expected to be of DateTimeOffset values.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, DateTimeOffset[])> CreateTryReadParameterByIdAsDateTimeOffsetArrayCommand(ushort contextId, ushort parameterId, int startingElementIndex = 0, int elementCount = 0);

        /// <summary>
        /// Creates a command for reading a parameter by identifier in string format that may not exist.
        /// </summary>
        /// <returns>Returns a tuple where the first value True if the parameter was found otherwise false.</returns>
        IPiccoloCommand<(bool, string)> CreateTryReadParameterArrayAsStringCommand(ushort contextId, ushort parameterId);

        #endregion Try Methods
    }
}
