namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

    /// <inheritdoc cref="IReadParametersCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParametersV1 instead.")]
    public class ReadParametersCommandFactory : IReadParametersCommandFactory
    {
        /// <inheritdoc />
        public byte CommandCode { get; } = 0x45;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 5;

        /// <summary>
        /// Injected by the component framework rather than a constructor, so it stays null until
        /// that framework fills it, and CreateCommand logs through it unconditionally.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        /// <remarks>
        /// This method can ONLY generate 'Get Parameters' commands, when Piccolo 2 needs 'Set Parameters' in future
        /// then we will have to create a new non-obsolete way of getting the command because the new method will only
        /// have the responsibility constructing get commands.
        /// </remarks>
        /// <exception cref="ArgumentNullException"> contexts is null. </exception>
        public IPiccoloCommand CreateCommand(IList<ProtocolContextRequest> contexts)
        {
            // Checked before any bytes are built so a null list fails with ArgumentNullException
            // instead of deep inside the context encoder.
            contexts.ThrowIfNull(nameof(contexts));

            var piccoloReadBitStream = new PiccoloReadBitStream();

            // The command code must be the first byte of the stream; the contexts are encoded
            // after it.
            piccoloReadBitStream.AppendByte(this.CommandCode);
            piccoloReadBitStream.EncodeAndAppendContexts(contexts);

            this._logger.Debug(() => FormattableString.Invariant($"Creating LPI Get Parameters command: {piccoloReadBitStream.Stream.ToHexString(" ")}."));

            // The final true flag is passed the same way by the other write factories that build
            // their stream with a bit stream.
            return new PiccoloCommand(PiccoloServiceType.Programming, piccoloReadBitStream.Stream, true);
        }
    }
}
