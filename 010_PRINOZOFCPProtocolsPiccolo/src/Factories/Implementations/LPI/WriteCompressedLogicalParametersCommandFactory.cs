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

    /// <inheritdoc cref="IWriteLogicalParametersCommandFactory"/>
    public class WriteCompressedLogicalParametersCommandFactory : IWriteLogicalParametersCommandFactory
    {
        /// <summary>
        /// Turns the element keys into per-context requests before the generated compressed-write
        /// command encodes them.
        /// </summary>
        private readonly IProtocolContextRequestFactory _protocolContextRequestFactory;
        private readonly ILpiSetCompressedParametersV1aCommand _setCompressedParametersCommand;

        /// <inheritdoc cref="IWriteLogicalParametersCommandFactory"/> 
        public WriteCompressedLogicalParametersCommandFactory(
            ILpiSetCompressedParametersV1aCommand setCompressedParametersCommand) : this(
            setCompressedParametersCommand,
            ProtocolContextRequestFactory.Common)
        {
        }

        /// <summary>
        /// Used for mocking.
        /// </summary>
        public WriteCompressedLogicalParametersCommandFactory(
            ILpiSetCompressedParametersV1aCommand setCompressedParametersCommand,
            IProtocolContextRequestFactory protocolContextRequestFactory)
        {
            // Both dependencies are checked here so a missing one fails at construction, not on
            // the first write.
            _setCompressedParametersCommand = setCompressedParametersCommand.ThrowIfNull(nameof(setCompressedParametersCommand));
            _protocolContextRequestFactory = protocolContextRequestFactory.ThrowIfNull(nameof(protocolContextRequestFactory));
        }

        /// <inheritdoc />
        public bool IsCompressedWriteCommand => true;

        /// <inheritdoc />
        public byte CommandCode => InternalLpiSetCompressedParametersV1aCommand.CmdId;

        /// <inheritdoc cref="IWriteLogicalParametersCommandFactory.CapabilityBitIndex"/>
        public int CapabilityBitIndex => 24;

        /// <summary>
        /// Creates set compressed logical parameters command.
        /// </summary>
        /// <param name="elements">Elements to set logical parameters for.</param>
        /// <param name="data">Parameter values.</param>
        /// <param name="elementBitCounts">Number of element bits for each element.</param>
        /// <param name="contextPropertyProvider">Processing Context resolver, that calculcates number of Contexts required for compression, based on Processing Context capabilities. Can be null if &lt;see cref="FirmwareCapabilityProvider.Contexts" /&gt; is OneContext.</param>
        public IPiccoloCommand<INullResponse> CreateCommand(
            IReadOnlyList<ElementKey> elements,
            byte[] data,
            IDictionary<ElementKey, byte> elementBitCounts,
            IContextPropertyProvider contextPropertyProvider)
        {
            // The element list is grouped into context requests here. Unlike the uncompressed
            // factory, elementBitCounts is passed on because the compressed encoding needs each
            // element's bit width.
            var contexts = _protocolContextRequestFactory.CreateProtocolContextRequests(elements);
            return _setCompressedParametersCommand.CreateCommand(contexts, data, elementBitCounts, contextPropertyProvider);
        }
    }
}
