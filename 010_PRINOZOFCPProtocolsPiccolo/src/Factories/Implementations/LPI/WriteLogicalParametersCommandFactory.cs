namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
    using System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;

    /// <inheritdoc cref="IWriteLogicalParametersCommandFactory" />
    public class WriteLogicalParametersCommandFactory : IWriteLogicalParametersCommandFactory
    {
        /// <summary>
        /// Supplies context grouping. The short constructor uses the shared Common instance, and
        /// the long one lets tests inject a substitute.
        /// </summary>
        private readonly IProtocolContextRequestFactory _protocolContextRequestFactory;
        private readonly ILpiSetParametersV1Command _setParametersCommand;

        /// <inheritdoc cref="IWriteLogicalParametersCommandFactory" />
        public bool IsCompressedWriteCommand => false;
        /// <inheritdoc cref="IWriteLogicalParametersCommandFactory"/>
        public WriteLogicalParametersCommandFactory(ILpiSetParametersV1Command setParametersCommand) :
            this(setParametersCommand, ProtocolContextRequestFactory.Common)
        {
        }

        /// <summary>
        /// Constructes command factory.
        /// </summary>
        public WriteLogicalParametersCommandFactory(
            ILpiSetParametersV1Command setParametersCommand,
            IProtocolContextRequestFactory protocolContextRequestFactory)
        {
            // Null dependencies are rejected at construction so CreateCommand can use them without
            // checks.
            _setParametersCommand = setParametersCommand.ThrowIfNull(nameof(setParametersCommand));
            _protocolContextRequestFactory = protocolContextRequestFactory.ThrowIfNull(nameof(protocolContextRequestFactory));
        }

        /// <summary>
        /// Command code for the set parameters command.
        /// </summary>
        public byte CommandCode => InternalLpiSetParametersV1Command.CmdId;

        /// <summary>
        /// Bit index for the set parameters command.
        /// </summary>
        public int CapabilityBitIndex => 18;

        /// <summary>
        /// Creates uncompressed set logical parameters command.
        /// </summary>
        /// <param name="elements">Elements to set logical parameters for.</param>
        /// <param name="data">Parameter values.</param>
        /// <param name="elementBitCounts">Number of element bits for each element.</param>
        /// <param name="contextPropertyProvider">Processing Context resolver. Can be null if &lt;see cref="FirmwareCapabilityProvider.Contexts" /&gt; is OneContext.</param>
        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<ElementKey> elements, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
        {
            // elementBitCounts is accepted only to satisfy the interface and is not used. The
            // uncompressed encoding needs just the contexts, the data and the provider.
            var contexts = _protocolContextRequestFactory.CreateProtocolContextRequests(elements);
            return _setParametersCommand.CreateCommand(contexts, data, contextPropertyProvider);
        }
    }
}
