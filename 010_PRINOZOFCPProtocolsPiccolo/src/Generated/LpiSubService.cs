/*
 * Gives callers one place to get the LPI commands of the Piccolo protocol, each built with the
 * command processor, capability set and logger passed to the constructor. Each property passes its
 * backing field by ref, along with a factory, to ThreadSafe.LazyInit, so the object is built when
 * the property is read and kept in that field. Commands whose requests carry parameter contexts
 * are built in two layers. A public wrapper encodes the contexts into a Piccolo bit stream. A
 * matching internal command, taken from the Internal* properties, turns that stream into the
 * executable command and reports IsSupported. The remaining commands are built straight from the
 * processor, capability set and logger.
 */
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements both the public and the internal sub-service interface, so the same instance
    /// gives out the wrappers and the internal commands behind them.
    /// </summary>
    internal class LpiSubService : ILpiSubService, IInternalLpiSubService
    {
        /// <summary>
        /// The factory reads InternalCheckParametersV1, so the internal command is created by this
        /// factory if it does not yet exist, and the wrapper then keeps a reference to it.
        /// </summary>
        public ILpiCheckParametersV1Command CheckParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _checkParametersV1, () => new LpiCheckParametersV1Command(InternalCheckParametersV1, _commandProcessor)); }
        }
        public ILpiCopyGroupsByIdV1Command CopyGroupsByIdV1
        {
            // Like most of the non-wrapper commands below, this one gets the shared processor,
            // capability set and logger directly, with no internal command between it and the
            // processor.
            get { return ThreadSafe.LazyInit(ref _copyGroupsByIdV1Command, () => new LpiCopyGroupsByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiGetCapabilitiesV1Command GetCapabilitiesV1
        {
            get { return ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new LpiGetCapabilitiesV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiGetCompressedParametersV1Command GetCompressedParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _lpiGetCompressedParametersV1Command, () => new LpiGetCompressedParametersV1Command(InternalGetCompressedParametersV1, _commandProcessor)); }
        }
        public ILpiGetContextV1Command GetContextV1
        {
            get { return ThreadSafe.LazyInit(ref _getContextV1Command, () => new LpiGetContextV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiGetContextV2Command GetContextV2
        {
            get { return ThreadSafe.LazyInit(ref _getContextV2Command, () => new LpiGetContextV2Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiGetCookieV1Command GetCookieV1
        {
            get { return ThreadSafe.LazyInit(ref _getCookieV1Command, () => new LpiGetCookieV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiGetDiscoveryInfoV1Command GetDiscoveryInfoV1
        {
            get { return ThreadSafe.LazyInit(ref _getDiscoveryInfoV1Command, () => new LpiGetDiscoveryInfoV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiGetParametersV1Command GetParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _lpiGetParametersV1Command, () => new LpiGetParametersV1Command(InternalGetParametersV1, _commandProcessor)); }
        }
        public ILpiGetVersionV1Command GetVersionV1
        {
            get
            {
                // Uses a full delegate instead of a lambda because the factory does two things: it
                // builds the command and registers it.
                return ThreadSafe.LazyInit(ref _getVersionV1Command,
                    delegate
                    {
                        var command = new LpiGetVersionV1Command(_commandProcessor, _lpiCapabilities, _logger);
                        // Registration happens inside the factory, so the command is registered
                        // only when the factory runs, not on every read of GetVersionV1.
                        _commandRegistry.RegisterCacheableCommand(command);
                        return command;
                    });
            }
        }
        public ILpiRefreshContextByIdCommand RefreshContextById
        {
            // The property name has no version suffix, but the wrapper is built on
            // InternalRefreshContextByIdV1.
            get { return ThreadSafe.LazyInit(ref _lpiRefreshContextByIdCommand, () => new LpiRefreshContextByIdCommand(InternalRefreshContextByIdV1, _commandProcessor)); }
        }
        public ILpiRefreshContextsV1Command RefreshContextsV1
        {
            get { return ThreadSafe.LazyInit(ref _refreshContextsV1Command, () => new LpiRefreshContextsV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiRefreshContextsV2Command RefreshContextsV2
        {
            get { return ThreadSafe.LazyInit(ref _refreshContextsV2Command, () => new LpiRefreshContextsV2Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiRefreshContextsVirtualCommand RefreshContexts
        {
            // Reads RefreshContextsV1 and RefreshContextsV2 through their properties, so building
            // this command also creates both versioned commands if they do not exist yet.
            get { return ThreadSafe.LazyInit(ref _refreshContexts, () => new LpiRefreshContextsVirtualCommand(RefreshContextsV1, RefreshContextsV2)); }
        }
        public ILpiResetParametersV1aCommand ResetParametersV1a
        {
            get { return ThreadSafe.LazyInit(ref _resetParametersV1aCommand, () => new LpiResetParametersV1aCommand(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiRestoreParameterArrayByIdV1Command RestoreParameterArrayByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _restoreParameterArrayByIdV1Command, () => new LpiRestoreParameterArrayByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiSaveParameterArrayByIdV1Command SaveParameterArrayByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _saveParameterArrayByIdV1Command, () => new LpiSaveParameterArrayByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiSetCompressedParametersV1aCommand SetCompressedParametersV1a
        {
            // The nested class backing this property is SetCompressedParametersV1aCommand, without
            // the Lpi prefix used by the other wrappers.
            get { return ThreadSafe.LazyInit(ref _setCompressedParametersV1aCommand, () => new SetCompressedParametersV1aCommand(InternalSetCompressedParametersV1a, _commandProcessor)); }
        }
        public ILpiSetContextV1Command SetContextV1
        {
            get { return ThreadSafe.LazyInit(ref _setContextV1Command, () => new LpiSetContextV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiSetContextV2Command SetContextV2
        {
            get { return ThreadSafe.LazyInit(ref _setContextV2Command, () => new LpiSetContextV2Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        public ILpiSetParametersV1Command SetParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _lpiSetParametersV1Command, () => new LpiSetParametersV1Command(InternalSetParametersV1, _commandProcessor)); }
        }
        public ILpiSetParameterArrayByIdV1Command SetParameterArrayByIdV1
        {
            // This wrapper also takes the logger, unlike the other wrappers in this class, which
            // get only the internal command and the processor.
            get { return ThreadSafe.LazyInit(ref _lpiSetParameterArrayByIdV1Command, () => new LpiSetParameterArrayByIdV1Command(InternalSetParameterArrayByIdV1, _commandProcessor, _logger)); }
        }
        public ILpiSetParameterByIdV1Command SetParameterByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _lpiSetParameterByIdV1Command, () => new LpiSetParameterByIdV1Command(InternalSetParameterByIdV1, _commandProcessor)); }
        }
        public ILpiGetParameterArrayByIdCommands GetParameterArrayById
        {
            // The constructor arguments come in the opposite order from the other wrappers: the
            // processor first, then the internal command.
            get { return ThreadSafe.LazyInit(ref _lpiGetParameterArrayByIdCommands, () => new LpiGetParameterArrayByIdCommands(_commandProcessor, InternalGetParameterArrayByIdV1)); }
        }
        public ILpiGetParameterByIdCommands GetParameterById
        {
            // Built on InternalGetParameterByIdV1. The property and type names carry no version
            // suffix.
            get { return ThreadSafe.LazyInit(ref _lpiGetParameterByIdCommands, () => new LpiGetParameterByIdCommands(InternalGetParameterByIdV1, _commandProcessor)); }
        }
        public ILpiSetCookieV1Command SetCookieV1
        {
            // SetCookieV1 and ResetCookieV1 are both built on InternalSetCookieV1. Once that
            // internal command exists, both read the same instance from
            // _internalSetCookieV1Command.
            get { return ThreadSafe.LazyInit(ref _lpiSetCookieV1Command, () => new LpiSetCookieV1Command(InternalSetCookieV1, _commandProcessor)); }
        }
        public ILpiResetCookieV1Command ResetCookieV1
        {
            // Reset is a different wrapper type over the same internal set-cookie command, so it
            // reaches the processor through the same internal command as SetCookieV1.
            get { return ThreadSafe.LazyInit(ref _resetCookieV1Command, () => new LpiResetCookieV1Command(InternalSetCookieV1, _commandProcessor)); }
        }

        /// <summary>
        /// Stores the arguments without checking them. Every command created later uses these same
        /// references, so a null processor or capability set only surfaces when a command is first
        /// built or run.
        /// </summary>
        public LpiSubService(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ICacheableCommandRegistry commandRegistry, ISet<int> lpiCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _commandRegistry = commandRegistry;
            _lpiCapabilities = lpiCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// Backing fields for the lazily built commands. Each stays null until its property is
        /// first read.
        /// </summary>
        private LpiCheckParametersV1Command _checkParametersV1;
        private LpiGetCompressedParametersV1Command _lpiGetCompressedParametersV1Command;
        private LpiGetParametersV1Command _lpiGetParametersV1Command;
        private LpiRefreshContextByIdCommand _lpiRefreshContextByIdCommand;
        private SetCompressedParametersV1aCommand _setCompressedParametersV1aCommand;
        private LpiSetParametersV1Command _lpiSetParametersV1Command;
        private LpiSetParameterArrayByIdV1Command _lpiSetParameterArrayByIdV1Command;
        private LpiSetParameterByIdV1Command _lpiSetParameterByIdV1Command;
        private LpiGetParameterArrayByIdCommands _lpiGetParameterArrayByIdCommands;
        private LpiGetParameterByIdCommands _lpiGetParameterByIdCommands;
        private LpiSetCookieV1Command _lpiSetCookieV1Command;
        private LpiResetCookieV1Command _resetCookieV1Command;
        /// <summary>
        /// Typed as the interface because RefreshContexts exposes a composite built from the V1 and
        /// V2 commands.
        /// </summary>
        private ILpiRefreshContextsVirtualCommand _refreshContexts;
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Registry that GetVersionV1 adds its command to when the command is created.
        /// </summary>
        private readonly ICacheableCommandRegistry _commandRegistry;
        /// <summary>
        /// The same set instance is handed to every command built here, so any change made to it
        /// through this reference is seen by all of them.
        /// </summary>
        private readonly ISet<int> _lpiCapabilities;
        private readonly ICategorizedLogger _logger;
        private ILpiCopyGroupsByIdV1Command _copyGroupsByIdV1Command;
        private ILpiGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private ILpiGetContextV1Command _getContextV1Command;
        private ILpiGetContextV2Command _getContextV2Command;
        private ILpiGetCookieV1Command _getCookieV1Command;
        private ILpiGetDiscoveryInfoV1Command _getDiscoveryInfoV1Command;
        private ILpiGetVersionV1Command _getVersionV1Command;
        private ILpiRefreshContextsV1Command _refreshContextsV1Command;
        private ILpiRefreshContextsV2Command _refreshContextsV2Command;
        private ILpiResetParametersV1aCommand _resetParametersV1aCommand;
        private ILpiRestoreParameterArrayByIdV1Command _restoreParameterArrayByIdV1Command;
        private ILpiSaveParameterArrayByIdV1Command _saveParameterArrayByIdV1Command;
        private ILpiSetContextV1Command _setContextV1Command;
        private ILpiSetContextV2Command _setContextV2Command;
        /// <summary>
        /// Backing fields for the internal commands. The wrapper properties read these through the
        /// Internal* properties, not directly.
        /// </summary>
        private IInternalLpiCheckParametersV1Command _internalCheckParametersV1Command;
        private IInternalLpiGetCompressedParametersV1Command _internalGetCompressedParametersV1Command;
        private IInternalLpiGetParameterArrayByIdV1Command _internalGetParameterArrayByIdV1Command;
        private IInternalLpiGetParameterByIdV1Command _internalGetParameterByIdV1Command;
        private IInternalLpiGetParametersV1Command _internalGetParametersV1Command;

        private IInternalLpiRefreshContextByIdV1Command _internalRefreshContextByIdV1Command;
        private IInternalLpiSetCompressedParametersV1aCommand _internalSetCompressedParametersV1aCommand;
        private IInternalLpiSetCookieV1Command _internalSetCookieV1Command;
        private IInternalLpiSetParameterArrayByIdV1Command _internalSetParameterArrayByIdV1Command;
        private IInternalLpiSetParameterByIdV1Command _internalSetParameterByIdV1Command;
        private IInternalLpiSetParametersV1Command _internalSetParametersV1Command;

        /// <summary>
        /// Internal commands take the shared processor, capability set and logger. The wrappers
        /// above build their executable commands through these.
        /// </summary>
        public IInternalLpiCheckParametersV1Command InternalCheckParametersV1
        {
            // Reading this property directly and through CheckParametersV1 reaches the same
            // _internalCheckParametersV1Command field.
            get { return ThreadSafe.LazyInit(ref _internalCheckParametersV1Command, () => new InternalLpiCheckParametersV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiGetCompressedParametersV1Command InternalGetCompressedParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _internalGetCompressedParametersV1Command, () => new InternalLpiGetCompressedParametersV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiGetParameterArrayByIdV1Command InternalGetParameterArrayByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _internalGetParameterArrayByIdV1Command, () => new InternalLpiGetParameterArrayByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiGetParameterByIdV1Command InternalGetParameterByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _internalGetParameterByIdV1Command, () => new InternalLpiGetParameterByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiGetParametersV1Command InternalGetParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _internalGetParametersV1Command, () => new InternalLpiGetParametersV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiRefreshContextByIdV1Command InternalRefreshContextByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _internalRefreshContextByIdV1Command, () => new InternalLpiRefreshContextByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiSetCompressedParametersV1aCommand InternalSetCompressedParametersV1a
        {
            get { return ThreadSafe.LazyInit(ref _internalSetCompressedParametersV1aCommand, () => new InternalLpiSetCompressedParametersV1aCommand(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        /// <summary>
        /// Shared by SetCookieV1 and ResetCookieV1.
        /// </summary>
        public IInternalLpiSetCookieV1Command InternalSetCookieV1
        {
            get { return ThreadSafe.LazyInit(ref _internalSetCookieV1Command, () => new InternalLpiSetCookieV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiSetParameterArrayByIdV1Command InternalSetParameterArrayByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _internalSetParameterArrayByIdV1Command, () => new InternalLpiSetParameterArrayByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiSetParameterByIdV1Command InternalSetParameterByIdV1
        {
            get { return ThreadSafe.LazyInit(ref _internalSetParameterByIdV1Command, () => new InternalLpiSetParameterByIdV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }       
        public IInternalLpiSetParametersV1Command InternalSetParametersV1
        {
            get { return ThreadSafe.LazyInit(ref _internalSetParametersV1Command, () => new InternalLpiSetParametersV1Command(_commandProcessor, _lpiCapabilities, _logger)); }
        }
        /// <summary>
        /// Wrapper that encodes a list of contexts and leaves building the executable command to
        /// the internal check-parameters command. Its CreateCommand lets a caller build the command
        /// without running it.
        /// </summary>
        private sealed class LpiCheckParametersV1Command : ILpiCheckParametersV1Command, IIsSupportedCommand
        {
            private readonly IInternalLpiCheckParametersV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;

            public LpiCheckParametersV1Command(IInternalLpiCheckParametersV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            /// <summary>
            /// Reports whatever the internal command reports, so this wrapper is supported exactly
            /// when the internal command is.
            /// </summary>
            public bool IsSupported
            {
                get { return _internalCommand.IsSupported; }
            }
            
            /// <summary>
            /// Builds the command through CreateCommand, then hands it to the shared processor.
            /// Argument failures in CreateCommand are thrown before anything reaches the processor.
            /// </summary>
            public Task<ushort> CheckParametersAsync(IList<ProtocolContextRequest> contexts)
            {
                return _commandProcessor.ExecuteCommandAsync(CreateCommand(contexts));
            }

            /// <summary>
            /// Throws on a null contexts list before any encoding. The encoded stream is passed to
            /// the internal command, not the list itself.
            /// </summary>
            public IPiccoloCommand<ushort> CreateCommand(IList<ProtocolContextRequest> contexts)
            {
                contexts.ThrowIfNull(nameof(contexts));
                // The check and get wrappers encode into a PiccoloReadBitStream. The set wrappers
                // further down use a PiccoloWriteBitStream.
                var wrappedBitStream = new PiccoloReadBitStream();
                wrappedBitStream.EncodeAndAppendContexts(contexts);
                // The internal command receives the Stream property of the wrapped bit stream, not
                // the bit stream object itself.
                return _internalCommand.CreateCommand(wrappedBitStream.Stream);
            }
        }
        /// <summary>
        /// Same flow as the check-parameters wrapper, but the built command yields the compressed
        /// parameter bytes.
        /// </summary>
        private sealed class LpiGetCompressedParametersV1Command : ILpiGetCompressedParametersV1Command, IIsSupportedCommand
        {
            private readonly IInternalLpiGetCompressedParametersV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;

            public LpiGetCompressedParametersV1Command(IInternalLpiGetCompressedParametersV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported
            {
                get { return _internalCommand.IsSupported; }
            }
            
            /// <summary>
            /// The result type comes from the internal command: a byte array holding the compressed
            /// parameters.
            /// </summary>
            public Task<byte[]> GetCompressedParametersAsync(IList<ProtocolContextRequest> contexts)
            {
                return _commandProcessor.ExecuteCommandAsync(CreateCommand(contexts));
            }

            /// <summary>
            /// Null contexts throw here. An empty list is passed on to EncodeAndAppendContexts as
            /// is.
            /// </summary>
            public IPiccoloCommand<byte[]> CreateCommand(IList<ProtocolContextRequest> contexts)
            {
                contexts.ThrowIfNull(nameof(contexts));
                var wrappedBitStream = new PiccoloReadBitStream();
                wrappedBitStream.EncodeAndAppendContexts(contexts);
                return _internalCommand.CreateCommand(wrappedBitStream.Stream);
            }
        }
        /// <summary>
        /// Same flow as the other get wrappers. The built command yields a byte array of parameter
        /// data.
        /// </summary>
        private sealed class LpiGetParametersV1Command : ILpiGetParametersV1Command, IIsSupportedCommand
        {
            private readonly IInternalLpiGetParametersV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;

            public LpiGetParametersV1Command(IInternalLpiGetParametersV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported
            {
                get { return _internalCommand.IsSupported; }
            }
            
            /// <summary>
            /// Creates the command from the contexts and runs it on the shared processor. The
            /// task's result is the byte array the internal command produces.
            /// </summary>
            public Task<byte[]> GetParametersAsync(IList<ProtocolContextRequest> contexts)
            {
                return _commandProcessor.ExecuteCommandAsync(CreateCommand(contexts));
            }

            /// <summary>
            /// Encodes only the contexts. The get request carries no parameter data.
            /// </summary>
            public IPiccoloCommand<byte[]> CreateCommand(IList<ProtocolContextRequest> contexts)
            {
                contexts.ThrowIfNull(nameof(contexts));
                var wrappedBitStream = new PiccoloReadBitStream();
                wrappedBitStream.EncodeAndAppendContexts(contexts);
                return _internalCommand.CreateCommand(wrappedBitStream.Stream);
            }
        }
        /// <summary>
        /// Wrapper for writing compressed parameters. Besides the contexts, the encoding takes the
        /// data, per-element bit counts and a context property provider.
        /// </summary>
        private sealed class SetCompressedParametersV1aCommand : ILpiSetCompressedParametersV1aCommand, IIsSupportedCommand
        {
            private readonly IInternalLpiSetCompressedParametersV1aCommand _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;

            public SetCompressedParametersV1aCommand(IInternalLpiSetCompressedParametersV1aCommand internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported
            {
                get { return _internalCommand.IsSupported; }
            }
            
            /// <summary>
            /// The type argument INullResponse is given explicitly, and the method returns the
            /// non-generic Task, so callers only await completion.
            /// </summary>
            public Task SetCompressedParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
            {
                return _commandProcessor.ExecuteCommandAsync<INullResponse>(CreateCommand(contexts, data, elementBitCounts, contextPropertyProvider));
            }

            /// <summary>
            /// Unlike the other wrappers, this method does not check contexts itself before
            /// encoding. The contexts, data, bit counts and provider all go into
            /// EncodeAndAppendCompressedContexts.
            /// </summary>
            public IPiccoloCommand<INullResponse> CreateCommand(IList<ProtocolContextRequest> contexts, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
            {
                // A write stream is used here, matching the plain set-parameters wrapper below.
                var wrappedBitStream = new PiccoloWriteBitStream();
                // The elementBitCounts dictionary is keyed by ElementKey, with a byte per element.
                // It is handed to the encoder along with the data and provider.
                wrappedBitStream.EncodeAndAppendCompressedContexts(contexts, data, elementBitCounts, contextPropertyProvider);
                return _internalCommand.CreateCommand(wrappedBitStream.Stream);
            }
        }
        /// <summary>
        /// Wrapper for writing uncompressed parameters. Unlike the compressed variant, it takes no
        /// per-element bit counts.
        /// </summary>
        private sealed class LpiSetParametersV1Command : ILpiSetParametersV1Command, IIsSupportedCommand
        {
            private readonly IInternalLpiSetParametersV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;

            public LpiSetParametersV1Command(IInternalLpiSetParametersV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported
            {
                get { return _internalCommand.IsSupported; }
            }
            
            /// <summary>
            /// Builds the command and runs it on the processor, returning only completion. The
            /// explicit INullResponse type argument matches what CreateCommand returns.
            /// </summary>
            public Task SetParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data, IContextPropertyProvider contextPropertyProvider)
            {
                return _commandProcessor.ExecuteCommandAsync<INullResponse>(CreateCommand(contexts, data, contextPropertyProvider));
            }

            /// <summary>
            /// Throws on a null contexts list. The data and the context property provider are not
            /// checked here and go straight to the encoder.
            /// </summary>
            public IPiccoloCommand<INullResponse> CreateCommand(IList<ProtocolContextRequest> contexts, byte[] data, IContextPropertyProvider contextPropertyProvider)
            {
                contexts.ThrowIfNull(nameof(contexts));
                var wrappedBitStream = new PiccoloWriteBitStream();
                // This overload of EncodeAndAppendContexts takes the data and provider as well as
                // the contexts. The get and check wrappers pass only the contexts.
                wrappedBitStream.EncodeAndAppendContexts(contexts, data, contextPropertyProvider);
                // Like every wrapper here, only the stream reaches the internal command, which
                // turns it into the INullResponse command run by the processor.
                return _internalCommand.CreateCommand(wrappedBitStream.Stream);
            }
        }
    }
}
