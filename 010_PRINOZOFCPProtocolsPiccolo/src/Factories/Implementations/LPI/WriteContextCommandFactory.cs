namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

    /// <inheritdoc cref="IWriteContextCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetContextV1 instead.")]
    public class WriteContextCommandFactory : IWriteContextCommandFactory
    {
        /// <inheritdoc />
        public byte CommandCode { get; } = 0x48;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 8;

        /// <summary>
        /// Filled by the component framework instead of a constructor. CreateCommand logs through
        /// it without a null check.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Returns the expected size of the command's payload when given data of the provided size.
        /// </summary>
        /// <param name="dataSize">
        /// The size of the data to be contained in the command.
        /// </param>
        /// <returns>
        /// The expected size of the command's payload.
        /// </returns>
        public int ExpectedPayloadSize(int dataSize)
        {
            // Adds two bytes for the command code and the context index that precede the data. For
            // example, 10 data bytes give a payload of 12.
            return dataSize + 2; // command code + index not included in the given estimate.
        }

        /// <summary>
        /// Creates the set parameters command.
        /// </summary>
        /// <param name="contextIndex">The index of the context to set the data in.</param>
        /// <param name="data">The data to write to the context.</param>
        /// <returns>Command object representing the command.</returns>
        /// <exception cref="ArgumentOutOfRangeException"> return on command failure. </exception>
        /// <exception cref="ArgumentException"> Exception occurs included detail if error code has been returned. </exception>
        /// <exception cref="ArgumentNullException"> data is empty. </exception>
        public IPiccoloCommand<INullResponse> CreateCommand(int contextIndex, byte[] data)
        {
            // The index is sent as one byte, so it must be between 0 and 255 before the cast
            // below.
            contextIndex.ThrowIfOutOfBounds(nameof(contextIndex), 0, byte.MaxValue);
            // A null array fails here with NullReferenceException. An empty array is rejected as
            // out of range despite the documented exception.
            if (data.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(data), "Cannot write empty byte array to context.");
            }

            // The layout is code, index, then the raw data unchanged. The capacity equals
            // ExpectedPayloadSize(data.Length).
            var formattedCommand = new List<byte>(2 + data.Length) { this.CommandCode, (byte)contextIndex };
            formattedCommand.AddRange(data);

            this._logger.Debug(() => FormattableString.Invariant($"Creating set context command: {formattedCommand.ToHexString(" ")}."));

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, formattedCommand, true);
        }
    }
}
