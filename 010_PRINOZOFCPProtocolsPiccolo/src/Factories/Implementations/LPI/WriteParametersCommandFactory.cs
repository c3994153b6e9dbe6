namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

    /// <inheritdoc cref="IWriteParametersCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParametersV1 instead.")]
    public class WriteParametersCommandFactory : IWriteParametersCommandFactory
    {
        /// <summary>
        /// Checked non-null in the constructor and used only for the debug trace of the built
        /// stream.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public byte CommandCode { get; } = 0x44;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteParametersCommandFactory" /> class.
        /// </summary>
        /// <param name="logger">
        /// The syslog aware logger for this class. Must not be null.
        /// </param>
        /// <exception cref="ArgumentNullException"> logger is null. </exception>
        public WriteParametersCommandFactory(ICategorizedLogger logger)
        {
            this._logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <inheritdoc />
        /// <param name="data">
        /// The input byte array contains the parameter's value. These are formatted as groups of bits large enough to
        /// hold the parameter's element bits. These groups are then appended to one another.
        ///
        /// Each parameter is immediately followed by the next parameter. No padding is added.
        ///
        /// If the parameter's value is a floating point number, it must be converted with a <see cref="IEncodingService"/> before this method is called.
        /// </param>
        public IPiccoloCommand<INullResponse> CreateCommand(IList<ProtocolContextRequest> contexts, byte[] data, IContextPropertyProvider contextPropertyProvider)
        {
            // Only contexts is checked here. data and the provider go to the encoder unchecked,
            // and the provider may be null on single-context firmware.
            contexts.ThrowIfNull(nameof(contexts));

            var piccoloWriteBitStream = new PiccoloWriteBitStream();

            piccoloWriteBitStream.AppendByte(this.CommandCode);

            // The values are packed back to back with no padding, as the data parameter's
            // documentation describes. Any float values must already be encoded by the caller.
            piccoloWriteBitStream.EncodeAndAppendContexts(contexts, data, contextPropertyProvider);

            this._logger.Debug(() => FormattableString.Invariant($"Creating LPI Set Parameters command: {piccoloWriteBitStream.Stream.ToHexString(" ")}."));

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, piccoloWriteBitStream.Stream, true);
        }
    }
}
