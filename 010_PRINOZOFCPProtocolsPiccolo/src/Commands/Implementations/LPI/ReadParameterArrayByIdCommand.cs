using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadParameterArrayByIdCommand.
    /// </summary>
    /// <see cref="IReadParameterArrayByIdCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParameterArrayById instead.")]
    public class ReadParameterArrayByIdCommand : IReadParameterArrayByIdCommand
    {
        #region Dependencies

        /// <summary>
        /// Injected by the component framework; every read in this class goes through this one
        /// processor.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadParameterArrayByIdCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCapabilityBit Members

        /// <summary>
        /// One capability bit covers all the array and string read variants below, because they all
        /// come from one factory.
        /// </summary>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region IHasCommandCode Members

        /// <summary>
        /// Every typed variant shares this single command code, taken from the factory.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region ILpiReadParameterArrayByIdProvider Members

        /// <summary>
        /// Reads the parameter (which must be an array) with the specified ID as a bool[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>The parameter value as an bool[].</returns>
        public async Task<bool[]> ReadParameterByIdAsBoolArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // Start index and element count go to the factory unchanged. With the defaults of zero
            // and zero, the factory decides what range is read; this class adds no range check.
            var command = _commandFactory.CreateReadParameterByIdAsBoolArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            // Awaits with ConfigureAwait(false) so the continuation does not need the caller's
            // synchronization context; every read in this class does the same.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter (which must be an array) with the specified ID as a byte[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>The parameter value as a byte[].</returns>
        public async Task<byte[]> ReadParameterByIdAsByteArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // Same range arguments as the bool variant, forwarded unchecked; only the factory
            // method and so the result type differ.
            var command = _commandFactory.CreateReadParameterByIdAsByteArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter (which must be an array) with the specified ID as a DateTime[]
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>The DateTime[] value of the requested parameter.</returns>
        public async Task<DateTimeOffset[]> ReadParameterByIdAsDateTimeOffsetArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // Results come back as DateTimeOffset values, even though the summary above speaks of
            // DateTime.
            var command = _commandFactory.CreateReadParameterByIdAsDateTimeOffsetArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter (which must be an array) with the specified ID as a double[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>The parameter value as a double[].</returns>
        public async Task<double[]> ReadParameterByIdAsDoubleArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The element range is forwarded unchecked, the same as in the other array reads.
            var command = _commandFactory.CreateReadParameterByIdAsDoubleArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter (which must be an array) with the specified ID as a int[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>The parameter value as a int[].</returns>
        public async Task<int[]> ReadParameterByIdAsIntArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The element range is forwarded unchecked, the same as in the other array reads.
            var command = _commandFactory.CreateReadParameterByIdAsIntArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Reads the parameter with the specified ID as a string.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>The parameters string value. This method will not return null.</returns>
        public async Task<string> ReadParameterByIdAsStringAsync(UInt16 contextId, UInt16 parameterId)
        {
            // Takes no element range, so the factory decides how much of the parameter is read.
            var command = _commandFactory.CreateReadParameterByIdAsStringCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter (which must be an array) with the specified ID as a bool[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>Whether the parameter was found.</returns>
        public async Task<(bool, bool[])> TryReadParameterByIdAsBoolArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The Try variant returns a found flag with the array instead of failing on a missing
            // parameter, as the tuple return shows.
            var command = _commandFactory.CreateTryReadParameterByIdAsBoolArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter (which must be an array) with the specified ID as a byte[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>Whether the parameter was found, and if so the parameter value as a byte[].</returns>
        public async Task<(bool, byte[])> TryReadParameterByIdAsByteArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The tuple's first item says whether the parameter was found; check it before using
            // the array.
            var command = _commandFactory.CreateTryReadParameterByIdAsByteArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter (which must be an array) with the specified ID as a DateTime[] value.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>Tuple including whether the parameter was found, and if so the DateTime[] value of the requested parameter.</returns>
        public async Task<(bool, DateTimeOffset[])> TryReadParameterByIdAsDateTimeOffsetArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The tuple's first item says whether the parameter was found; check it before using
            // the array.
            var command = _commandFactory.CreateTryReadParameterByIdAsDateTimeOffsetArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter (which must be an array) with the specified ID as a double[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>Whether the parameter was found.</returns>
        public async Task<(bool, double[])> TryReadParameterByIdAsDoubleArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The tuple's first item says whether the parameter was found; check it before using
            // the array.
            var command = _commandFactory.CreateTryReadParameterByIdAsDoubleArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter (which must be an array) with the specified ID as a int[].
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <param name="startingElementIndex">Optional: the starting element index.</param>
        /// <param name="elementCount">Optional: the element count.</param>
        /// <returns>Whether the parameter was found.</returns>
        public async Task<(bool, int[])> TryReadParameterByIdAsIntArrayAsync(UInt16 contextId, UInt16 parameterId, Int32 startingElementIndex = 0, Int32 elementCount = 0)
        {
            // The tuple's first item says whether the parameter was found; check it before using
            // the array.
            var command = _commandFactory.CreateTryReadParameterByIdAsIntArrayCommand(contextId, parameterId, startingElementIndex, elementCount);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to read the parameter with the specified ID as a string.
        /// </summary>
        /// <param name="contextId">The parameter context ID.</param>
        /// <param name="parameterId">The parameter ID.</param>
        /// <returns>Tuple including whether the parameter was found, and if so the parameter string value.</returns>
        public async Task<(bool, string)> TryReadParameterByIdAsStringAsync(UInt16 contextId, UInt16 parameterId)
        {
            // This uses the factory's TryReadParameterArrayAsString method, whose name differs
            // from the ById pattern of the methods above; keep both names in step if either is
            // renamed.
            var command = _commandFactory.CreateTryReadParameterArrayAsStringCommand(contextId, parameterId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion ILpiReadParameterArrayByIdProvider Members
    }
}
