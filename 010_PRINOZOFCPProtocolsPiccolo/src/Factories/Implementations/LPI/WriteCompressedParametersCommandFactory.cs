namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

    /// <inheritdoc cref="IWriteCompressedParametersCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCompressedParametersV1a instead.")]
    public class WriteCompressedParametersCommandFactory : IWriteCompressedParametersCommandFactory
    {
        /// <summary>
        /// Required by the constructor, so it is never null once the object exists.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public byte CommandCode { get; } = 0x46;

        /// <summary>
        /// Gets the capability bit number. 
        /// </summary>
        public int CapabilityBitIndex { get; } = AddressRange.GetBitCount(3, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="WriteCompressedParametersCommandFactory" /> class.
        /// </summary>
        /// <param name="logger">
        /// The syslog aware logger for this class. Must not be null.
        /// </param>
        /// <exception cref="ArgumentNullException"> logger is null. </exception>
        public WriteCompressedParametersCommandFactory(ICategorizedLogger logger)
        {
            this._logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <summary>
        /// Creates the set compressed logical parameters command.
        /// </summary>
        /// <param name="contexts">
        /// Processing Context.
        /// </param>
        /// <param name="data">
        /// Data in compressed format.
        /// </param>
        /// <param name="elementBitCounts">
        /// Number of bits for each element.
        /// </param>
        /// <param name="contextPropertyProvider">Processing Context resolver, that calculcates number of Contexts required
        /// for compression, based on Processing Context capabilities.</param>
        /// <returns>
        /// A command stream.
        /// </returns>
        /// <exception cref="ArgumentNullException"> One of the parameters is null. </exception>
        /// <exception cref="ArgumentOutOfRangeException"> parameterValue is outside the allowable range. </exception>
        /// <exception cref="ArgumentException"> Exception occurs included detail if error code has been returned. </exception>
        public IPiccoloCommand<INullResponse> CreateCommand(
            IList<ProtocolContextRequest> contexts,
            byte[] data,
            IDictionary<ElementKey, byte> elementBitCounts,
            IContextPropertyProvider contextPropertyProvider)
        {
            // The order matters: the command code is written first, then the contexts packed with
            // per-element bit counts.
            var commandStream = new PiccoloWriteBitStream();

            commandStream.AppendByte(this.CommandCode);
            // The compressed layout depends on elementBitCounts and on how many contexts the
            // provider says compression needs, so data alone does not determine the stream.
            commandStream.EncodeAndAppendCompressedContexts(contexts, data, elementBitCounts, contextPropertyProvider);

            this._logger.Debug(() => FormattableString.Invariant($"Creating LPI Set Compressed Parameters command: {commandStream.Stream.ToHexString(" ")}."));

            // The reply carries no payload, so a null-response command type is used.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming, commandStream.Stream, true);
        }
    }
}
