/*
 * Exposes a device's multimodal commands as objects that are built on first read of their
 * property, cached in a field through ThreadSafe.LazyInit, and share the command processor,
 * capability set and logger given to the constructor. Four public commands (record counts V1 and
 * V2, start records V1 and V2) are thin adapters. Each gets its internal command from the matching
 * Internal* property, builds a request with fixed or validated arguments, and usually wraps it so
 * the same bytes, service and lock flag are sent while the decoded response is reshaped. The V2
 * adapters turn a non-Success return code into an InvalidOperationException. A static helper maps
 * capability numbers reported by the device to modality identifiers through a lookup table.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Contains the capability commands used to interact with the multimodal subsystem of the device.
    /// </summary>
    internal class MultimodalSubsystem : IMultimodalSubsystem, IInternalMultimodalSubsystem
    {
        /// <summary>
        /// Caches for the four public adapter commands. Each is filled on the first read of its
        /// property. It wraps whatever the matching Internal* property returns at that moment, so
        /// the adapter adds no request logic of its own beyond choosing arguments.
        /// </summary>
        private MmGetNumberOfRecordsAvailableV1Command _getNumberOfRecordsAvailableV1Command;
        private MmGetNumberOfRecordsAvailableV2Command _getNumberOfRecordsAvailableV2Command;
        private IMmStartRecordsRequestV1Command _mmStartRecordsRequestV1Command;
        private IMmStartRecordsRequestV2Command _mmStartRecordsRequestV2Command;
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICacheableCommandRegistry _commandRegistry;
        /// <summary>
        /// Capability numbers handed unchanged to every command this class builds directly. The
        /// four adapters see them only through the internal commands they wrap.
        /// </summary>
        private readonly ISet<int> _multimodalCapabilities;
        private readonly ICategorizedLogger _logger;
        private IMmGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IMmGetControlFlagsV1Command _getControlFlagsV1Command;
        private IMmGetModalityIdentifierCapabilitiesV1Command _getModalityIdentifierCapabilitiesV1Command;
        private IMmGetModalityInformationV1Command _getModalityInformationV1Command;
        private IMmGetModalityInformationV2Command _getModalityInformationV2Command;
        private IMmGetStatusV1Command _getStatusV1Command;
        private IMmNoOpV1Command _noOpV1Command;
        private IMmSetControlFlagsV1Command _setControlFlagsV1Command;
        private IMmStopRecordsRequestV1Command _stopRecordsRequestV1Command;
        private IMmStopRecordsRequestV2Command _stopRecordsRequestV2Command;
        /// <summary>
        /// Caches behind the Internal* properties. These internal commands build the actual
        /// requests and decode raw responses, both for direct callers and as the inner command of
        /// the public adapters above.
        /// </summary>
        private IInternalMmGetNumberOfRecordsAvailableV1Command _internalGetNumberOfRecordsAvailableV1Command;
        private IInternalMmGetNumberOfRecordsAvailableV2Command _internalGetNumberOfRecordsAvailableV2Command;
        private IInternalMmStartRecordsRequestV1Command _internalStartRecordsRequestV1Command;
        private IInternalMmStartRecordsRequestV2Command _internalStartRecordsRequestV2Command;
        /// <summary>
        /// Contains the MM_GET_NUMBER_OF_RECORDS_AVAILABLE_V1 command and its associated helper methods.
        /// </summary>
        public IMmGetNumberOfRecordsAvailableV1Command GetNumberOfRecordsAvailableV1 => ThreadSafe.LazyInit(ref _getNumberOfRecordsAvailableV1Command, () => new MmGetNumberOfRecordsAvailableV1Command(this.InternalGetNumberOfRecordsAvailableV1, _commandProcessor));

        /// <summary>
        /// Contains the MM_GET_NUMBER_OF_RECORDS_AVAILABLE_V2 command and its associated helper methods.
        /// </summary>
        public IMmGetNumberOfRecordsAvailableV2Command GetNumberOfRecordsAvailableV2 => ThreadSafe.LazyInit(ref _getNumberOfRecordsAvailableV2Command, () => new MmGetNumberOfRecordsAvailableV2Command(this.InternalGetNumberOfRecordsAvailableV2, _commandProcessor));

        /// <summary>
        /// Contains the MM_START_RECORDS_REQUEST_V1 command and its associated helper methods.
        /// </summary>
        public IMmStartRecordsRequestV1Command StartRecordsRequestV1 => ThreadSafe.LazyInit<IMmStartRecordsRequestV1Command>(ref _mmStartRecordsRequestV1Command, () => new MmStartRecordsRequestV1(this.InternalStartRecordsRequestV1, _commandProcessor));

        /// <summary>
        /// Contains the MM_START_RECORDS_REQUEST_V2 command and its associated helper methods.
        /// </summary>
        public IMmStartRecordsRequestV2Command StartRecordsRequestV2 => ThreadSafe.LazyInit<IMmStartRecordsRequestV2Command>(ref _mmStartRecordsRequestV2Command, () => new MmStartRecordsRequestV2(this.InternalStartRecordsRequestV2, _commandProcessor));

        /// <summary>
        /// Creates an enumeration of <see cref="Programmers.Connection.OperableModalityIdentifiers"/> based on the modality identifier capabilities reported by the device.
        /// </summary>
        public static ISet<OperableModalityIdentifiers> GetModalitiesFromCapabilities(IEnumerable<int> modalityCapabilities, ICategorizedLogger logger)
        {
            // A set is used, so a capability reported twice, or two capabilities mapping to the
            // same modality, yields one entry. An empty input gives an empty set and logs nothing.
            var modalities = new HashSet<OperableModalityIdentifiers>();

            foreach(var capability in modalityCapabilities)
            {
                // Capabilities missing from the lookup table do not stop the loop; they are logged
                // and skipped. For example, input [a, a, z] where only a is in the table returns a
                // one-element set and logs a single warning for z.
                if(ModalityCapabilitiesLookupTable.CapabilityToModalityMap.TryGetValue(capability, out var matchingModality))
                {
                    modalities.Add(matchingModality);
                }
                else
                {
                    // FormattableString.Invariant formats the number with the invariant culture,
                    // so the warning text does not change with the machine's locale.
                    logger.Warn(FormattableString.Invariant($"PRINOZO must be updated to support modality identifier capability bit {capability}."));
                }
            }

            // A new set is built on every call and nothing is cached, so the caller may modify the
            // result freely.
            return modalities;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="MultimodalSubsystem"/> class.
        /// </summary>
        public MultimodalSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ICacheableCommandRegistry commandRegistry, ISet<int> multimodalCapabilities, ICategorizedLogger logger)
        {
            // The constructor only stores its dependencies. No command object exists until its
            // property is first read, so constructing this class sends nothing to the device.
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _commandRegistry = commandRegistry;
            _multimodalCapabilities = multimodalCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// Contains the MM_GET_CAPABILITIES_V1 command and its associated helper methods.
        /// </summary>
        public IMmGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit<IMmGetCapabilitiesV1Command>(ref _getCapabilitiesV1Command, () => new MmGetCapabilitiesV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_GET_CONTROL_FLAGS_V1 command and its associated helper methods.
        /// </summary>
        public IMmGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit<IMmGetControlFlagsV1Command>(ref _getControlFlagsV1Command, () => new MmGetControlFlagsV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_GET_MODALITY_IDENTIFIER_CAPABILITIES_V1 command and its associated helper methods.
        /// </summary>
        public IMmGetModalityIdentifierCapabilitiesV1Command GetModalityIdentifierCapabilitiesV1 => ThreadSafe.LazyInit<IMmGetModalityIdentifierCapabilitiesV1Command>(ref _getModalityIdentifierCapabilitiesV1Command, () =>
        {
            // Unlike the other factories, this one also registers the new command with the
            // cacheable command registry. It is the only command in this class handed to the
            // registry.
            var command = new MmGetModalityIdentifierCapabilitiesV1Command(_commandProcessor, _multimodalCapabilities, _logger);
            // Registration sits inside the factory, so it runs when LazyInit invokes the factory
            // rather than on every read of the property.
            _commandRegistry.RegisterCacheableCommand(command);
            return command;
        });

        /// <summary>
        /// Contains the MM_GET_MODALITY_INFORMATION_V1 command and its associated helper methods.
        /// </summary>
        public IMmGetModalityInformationV1Command GetModalityInformationV1 => ThreadSafe.LazyInit<IMmGetModalityInformationV1Command>(ref _getModalityInformationV1Command, () => new MmGetModalityInformationV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_GET_MODALITY_INFORMATION_V2 command and its associated helper methods.
        /// </summary>
        public IMmGetModalityInformationV2Command GetModalityInformationV2 => ThreadSafe.LazyInit<IMmGetModalityInformationV2Command>(ref _getModalityInformationV2Command, () => new MmGetModalityInformationV2Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_GET_STATUS_V1 command and its associated helper methods.
        /// </summary>
        public IMmGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit<IMmGetStatusV1Command>(ref _getStatusV1Command, () => new MmGetStatusV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_NO_OP_V1 command and its associated helper methods.
        /// </summary>
        public IMmNoOpV1Command NoOpV1 => ThreadSafe.LazyInit<IMmNoOpV1Command>(ref _noOpV1Command, () => new MmNoOpV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_SET_CONTROL_FLAGS_V1 command and its associated helper methods.
        /// </summary>
        public IMmSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit<IMmSetControlFlagsV1Command>(ref _setControlFlagsV1Command, () => new MmSetControlFlagsV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_STOP_RECORDS_REQUEST_V1 command and its associated helper methods.
        /// </summary>
        public IMmStopRecordsRequestV1Command StopRecordsRequestV1 => ThreadSafe.LazyInit<IMmStopRecordsRequestV1Command>(ref _stopRecordsRequestV1Command, () => new MmStopRecordsRequestV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// Contains the MM_STOP_RECORDS_REQUEST_V2 command and its associated helper methods.
        /// </summary>
        public IMmStopRecordsRequestV2Command StopRecordsRequestV2 => ThreadSafe.LazyInit<IMmStopRecordsRequestV2Command>(ref _stopRecordsRequestV2Command, () => new MmStopRecordsRequestV2Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <inheritdoc/>
        public IInternalMmGetNumberOfRecordsAvailableV1Command InternalGetNumberOfRecordsAvailableV1 => ThreadSafe.LazyInit<IInternalMmGetNumberOfRecordsAvailableV1Command>(ref _internalGetNumberOfRecordsAvailableV1Command, () => new InternalMmGetNumberOfRecordsAvailableV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <inheritdoc/>
        public IInternalMmGetNumberOfRecordsAvailableV2Command InternalGetNumberOfRecordsAvailableV2 => ThreadSafe.LazyInit<IInternalMmGetNumberOfRecordsAvailableV2Command>(ref _internalGetNumberOfRecordsAvailableV2Command, () => new InternalMmGetNumberOfRecordsAvailableV2Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <inheritdoc/>
        public IInternalMmStartRecordsRequestV1Command InternalStartRecordsRequestV1 => ThreadSafe.LazyInit<IInternalMmStartRecordsRequestV1Command>(ref _internalStartRecordsRequestV1Command, () => new InternalMmStartRecordsRequestV1Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <inheritdoc/>
        public IInternalMmStartRecordsRequestV2Command InternalStartRecordsRequestV2 => ThreadSafe.LazyInit<IInternalMmStartRecordsRequestV2Command>(ref _internalStartRecordsRequestV2Command, () => new InternalMmStartRecordsRequestV2Command(_commandProcessor, _multimodalCapabilities, _logger));

        /// <summary>
        /// MM_GET_NUMBER_OF_RECORDS_AVAILABLE_V1 command.
        /// </summary>
        private class MmGetNumberOfRecordsAvailableV1Command : IMmGetNumberOfRecordsAvailableV1Command, IIsSupportedCommand
        {
            /// <summary>
            /// The internal command produces the request bytes and decodes the raw response. This
            /// class only picks the arguments and reshapes what is decoded.
            /// </summary>
            private readonly IInternalMmGetNumberOfRecordsAvailableV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;
            public MmGetNumberOfRecordsAvailableV1Command(IInternalMmGetNumberOfRecordsAvailableV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            /// <summary>
            /// Support is taken from the internal command, so the adapter and the command it wraps
            /// report the same answer.
            /// </summary>
            public bool IsSupported => _internalCommand.IsSupported;

            /// <inheritdoc/>
            public Task<int> GetNumberOfRecordsAvailableAsync(OperableModalityIdentifiers modalityIdentifier)
            {
                // A default CancellationToken is passed, so this call can't be cancelled from
                // here. A caller needing cancellation can use CreateCommand with the processor
                // directly.
                return _commandProcessor.ExecuteCommandAsync(CreateCommand(modalityIdentifier), default(CancellationToken));
            }

            /// <inheritdoc/>
            public IPiccoloCommand<int> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
            {
                // The plain request passes true and sequence number 0. The try variant below
                // passes false and the caller's number, so these two arguments are the only
                // difference between the two requests built by the internal command.
                return new WrappedCommand(_internalCommand.CreateCommand(modalityIdentifier, true, 0));
            }

            /// <inheritdoc/>
            public IPiccoloCommand<IMmTryGetNumberOfRecordsAvailableV1DefaultResponse> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
            {
                // The caller's starting sequence number is forwarded as is. The decoded result
                // keeps both the sequence-present flag and the nullable count, whereas the plain
                // command returns only the count.
                return new WrappedTryCommand(_internalCommand.CreateCommand(modalityIdentifier, false, startingSequenceNumber));
            }

            /// <summary>
            /// Adapter that sends the internal request unchanged but decodes it to the bare record
            /// count. Service, IsProgrammingLockRequired and CommandBytes all forward, so the
            /// processor handles it exactly like the internal command.
            /// </summary>
            private class WrappedCommand : IPiccoloCommand<int>, ICanDecodeResponse<int>
            {
                private readonly IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response> _internalCommand;

                public WrappedCommand(IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response> internalCommand)
                {
                    _internalCommand = internalCommand;
                }

                /// <summary>
                /// Decoding is delegated, so remainingBytes is whatever the internal decoder leaves
                /// of responseFromAid. Every response field except NumberOfRecordsAvailable is
                /// dropped.
                /// </summary>
                public int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    return _internalCommand.DecodeResponse(responseFromAid, out remainingBytes).NumberOfRecordsAvailable;
                }

                public PiccoloServiceType Service => _internalCommand.Service;

                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
            }

            /// <summary>
            /// Adapter for the try variant. It sends the same bytes as the internal command and
            /// copies two decoded fields into the public try-response type.
            /// </summary>
            private class WrappedTryCommand : IPiccoloCommand<IMmTryGetNumberOfRecordsAvailableV1DefaultResponse>, ICanDecodeResponse<IMmTryGetNumberOfRecordsAvailableV1DefaultResponse>
            {
                private readonly IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response> _internalCommand;

                public WrappedTryCommand(IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response> internalCommand)
                {
                    _internalCommand = internalCommand;
                }

                public IMmTryGetNumberOfRecordsAvailableV1DefaultResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    var response = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                    // SequencePresent is exposed as IsSequenceNumberPresentOnDevice, and the count
                    // is carried into a nullable ushort.
                    return new MmTryGetNumberOfRecordsAvailableV1Response(response.SequencePresent, response.NumberOfRecordsAvailable);
                }

                public PiccoloServiceType Service => _internalCommand.Service;

                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;

                /// <summary>
                /// Immutable holder. Both values are set once in the constructor and read through
                /// getter-only properties.
                /// </summary>
                private class MmTryGetNumberOfRecordsAvailableV1Response : IMmTryGetNumberOfRecordsAvailableV1DefaultResponse
                {
                    public MmTryGetNumberOfRecordsAvailableV1Response(bool isSequenceNumberPresentOnDevice, ushort? numberOfRecordsAvailable)
                    {
                        IsSequenceNumberPresentOnDevice = isSequenceNumberPresentOnDevice;
                        NumberOfRecordsAvailable = numberOfRecordsAvailable;
                    }

                    public bool IsSequenceNumberPresentOnDevice { get; }

                    public ushort? NumberOfRecordsAvailable { get; }
                }
            }
        }

        /// <summary>
        /// MM_GET_NUMBER_OF_RECORDS_AVAILABLE_V2 command.
        /// </summary>
        private class MmGetNumberOfRecordsAvailableV2Command : IMmGetNumberOfRecordsAvailableV2Command, IIsSupportedCommand
        {
            /// <summary>
            /// Mirrors the V1 adapter, but both of its decoders check the device's return code and
            /// also carry the newest sequence number.
            /// </summary>
            private readonly IInternalMmGetNumberOfRecordsAvailableV2Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;
            public MmGetNumberOfRecordsAvailableV2Command(IInternalMmGetNumberOfRecordsAvailableV2Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported => _internalCommand.IsSupported;

            /// <inheritdoc/>
            public Task<IMmGetNumberOfRecordsAvailableV2DefaultResponse> GetNumberOfRecordsAvailableAsync(OperableModalityIdentifiers modalityIdentifier)
            {
                // As in V1, a default token is used, so this helper offers no cancellation.
                return _commandProcessor.ExecuteCommandAsync(CreateCommand(modalityIdentifier), default(CancellationToken));
            }

            /// <inheritdoc/>
            public IPiccoloCommand<IMmGetNumberOfRecordsAvailableV2DefaultResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
            {
                // Same fixed arguments as the V1 plain request: true with sequence number 0.
                return new WrappedCommand(_internalCommand.CreateCommand(modalityIdentifier, true, 0));
            }

            /// <inheritdoc/>
            public IPiccoloCommand<IMmTryGetNumberOfRecordsAvailableV2DefaultResponse> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
            {
                // Passes false with the caller's starting sequence number into the same internal
                // CreateCommand.
                return new WrappedTryCommand(_internalCommand.CreateCommand(modalityIdentifier, false, startingSequenceNumber));
            }

            /// <summary>
            /// Adapter that returns the full V2 count response. The request properties forward to
            /// the internal command, so only decoding differs.
            /// </summary>
            private class WrappedCommand : IPiccoloCommand<IMmGetNumberOfRecordsAvailableV2DefaultResponse>, ICanDecodeResponse<IMmGetNumberOfRecordsAvailableV2DefaultResponse>
            {
                private readonly IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response> _internalCommand;

                public WrappedCommand(IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response> internalCommand)
                {
                    _internalCommand = internalCommand;
                }

                public IMmGetNumberOfRecordsAvailableV2DefaultResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    var response = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                    // Any return code other than MmErrorCodes.Success stops decoding with an
                    // InvalidOperationException whose message includes the code. A caller
                    // therefore never receives a response built from a failed read.
                    if(response.ReturnCode != MmErrorCodes.Success)
                    {
                        throw new InvalidOperationException($"An error has occurred while reading records. Error code: {response.ReturnCode}");
                    }
                    // Copies the three decoded fields. The constructor takes a non-nullable count,
                    // unlike the try response.
                    return new MmGetNumberOfRecordsAvailableV2Response(response.SequencePresent, response.NumberOfRecordsAvailable, response.NewestSequenceNumber);
                }

                public PiccoloServiceType Service => _internalCommand.Service;

                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;

                /// <summary>
                /// Immutable holder for the plain V2 result, with all three values fixed at
                /// construction.
                /// </summary>
                private class MmGetNumberOfRecordsAvailableV2Response : IMmGetNumberOfRecordsAvailableV2DefaultResponse
                {
                    public MmGetNumberOfRecordsAvailableV2Response(bool responseFlagsSequencePresent, ushort numberOfRecordsAvailable, uint newestSequenceNumber)
                    {
                        ResponseFlagsSequencePresent = responseFlagsSequencePresent;
                        NumberOfRecordsAvailable = numberOfRecordsAvailable;
                        NewestSequenceNumber = newestSequenceNumber;
                    }

                    public bool ResponseFlagsSequencePresent { get; }

                    public ushort NumberOfRecordsAvailable { get; }

                    public uint NewestSequenceNumber { get; }
                }
            }

            /// <summary>
            /// Try-variant adapter for V2. It applies the same return-code rule as the plain
            /// decoder above.
            /// </summary>
            private class WrappedTryCommand : IPiccoloCommand<IMmTryGetNumberOfRecordsAvailableV2DefaultResponse>, ICanDecodeResponse<IMmTryGetNumberOfRecordsAvailableV2DefaultResponse>
            {
                private readonly IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response> _internalCommand;

                public WrappedTryCommand(IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response> internalCommand)
                {
                    _internalCommand = internalCommand;
                }

                public IMmTryGetNumberOfRecordsAvailableV2DefaultResponse DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    var response = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                    // The exception text matches the plain V2 decoder's, so the message alone does
                    // not show which request failed.
                    if(response.ReturnCode != MmErrorCodes.Success)
                    {
                        throw new InvalidOperationException($"An error has occurred while reading records. Error code: {response.ReturnCode}");
                    }
                    // Carries the same three decoded fields as the plain response, under the try
                    // interface's names and with a nullable count type.
                    return new MmTryGetNumberOfRecordsAvailableV2Response(response.SequencePresent, response.NumberOfRecordsAvailable, response.NewestSequenceNumber);
                }

                public PiccoloServiceType Service => _internalCommand.Service;

                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;

                /// <summary>
                /// Immutable holder for the try result, with values set only in the constructor.
                /// </summary>
                private class MmTryGetNumberOfRecordsAvailableV2Response : IMmTryGetNumberOfRecordsAvailableV2DefaultResponse
                {
                    public MmTryGetNumberOfRecordsAvailableV2Response(bool isSequenceNumberPresentOnDevice, ushort? numberOfRecordsAvailable, uint newestSequenceNumber)
                    {
                        IsSequenceNumberPresentOnDevice = isSequenceNumberPresentOnDevice;
                        NumberOfRecordsAvailable = numberOfRecordsAvailable;
                        NewestSequenceNumber = newestSequenceNumber;
                    }

                    public bool IsSequenceNumberPresentOnDevice { get; }

                    public ushort? NumberOfRecordsAvailable { get; }

                    public uint NewestSequenceNumber { get; }
                }
            }
        }

        /// <summary>
        /// MM_START_RECORDS_REQUEST_V1 command.
        /// </summary>
        public class MmStartRecordsRequestV1 : IMmStartRecordsRequestV1Command, IIsSupportedCommand
        {
            /// <summary>
            /// This start request has no decoding adapter: CreateCommand hands back the internal
            /// command itself.
            /// </summary>
            private readonly IInternalMmStartRecordsRequestV1Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;
            public MmStartRecordsRequestV1(IInternalMmStartRecordsRequestV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported => _internalCommand.IsSupported;

            /// <summary>
            /// Executes a V1 START RECORDS REQUEST command.
            /// Throws exception if command fails.
            /// </summary>
            /// <param name="modalityIdentifier">Modality for which records will be sent</param>
            /// <param name="sendContinuousResponses">If true, send responses continuously. If false, send only one response.</param>
            /// <param name="startingSequenceNumber">Sequence number of first record to be sent. If null, HearingInstrument will generate
            /// response containing highest sequence number, or else all available records if the device is from the factory.</param>
            /// <param name="numberOfRecordsToRead">Number of records to be returned or null. If null, HearingInstrument will respond with
            /// just one record and sequence number unless sendContinuousReponses is true.</param>
            public Task StartRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier, bool sendContinuousResponses, uint? startingSequenceNumber, ushort? numberOfRecordsToRead)
            {
                // Because CreateCommand runs before the task is returned, an invalid count throws
                // directly from this method. The INullResponse result means awaiting only signals
                // completion, and the default token gives no cancellation.
                return _commandProcessor.ExecuteCommandAsync<INullResponse>(CreateCommand(modalityIdentifier, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead), default(CancellationToken));
            }

            /// <inheritdoc/>
            public IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool sendContinuousResponses, uint? startingSequenceNumber, ushort? numberOfRecordsToRead)
            {
                // The count is validated only for one-shot requests; with continuous responses any
                // value, including 0, is accepted. The cast to int? keeps null as null, so ?.
                // skips the check. Since a ushort can never exceed ushort.MaxValue, 0 is the only
                // value outside the range 1 to ushort.MaxValue.
                if(!sendContinuousResponses)
                {
                    ((int?)numberOfRecordsToRead)?.ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), 1, ushort.MaxValue);
                }
                // Nullable arguments are flattened. Whether a starting sequence number was given
                // becomes the flag, and a missing number or count is sent as 0. For example,
                // (continuous false, start null, count 5) gives flag false, sequence 0, count 5,
                // while (start 1200, count null) gives flag true, sequence 1200, count 0.
                var internalCommand = _internalCommand.CreateCommand(modalityIdentifier, startingSequenceNumber.HasValue, sendContinuousResponses, startingSequenceNumber ?? default, numberOfRecordsToRead ?? default);
                // Returned unwrapped, so decoding and any error handling are entirely up to the
                // internal command.
                return internalCommand;
            }
        }

        /// <summary>
        /// MM_START_RECORDS_REQUEST_V2 command.
        /// </summary>
        public class MmStartRecordsRequestV2 : IMmStartRecordsRequestV2Command, IIsSupportedCommand
        {
            /// <summary>
            /// Argument handling matches V1. The difference is that the result is wrapped to return
            /// the device's request id and to check its return code.
            /// </summary>
            private readonly IInternalMmStartRecordsRequestV2Command _internalCommand;
            private readonly IPiccoloCommandProcessor _commandProcessor;
            public MmStartRecordsRequestV2(IInternalMmStartRecordsRequestV2Command internalCommand, IPiccoloCommandProcessor commandProcessor)
            {
                _internalCommand = internalCommand;
                _commandProcessor = commandProcessor;
            }

            public bool IsSupported => _internalCommand.IsSupported;

            /// <summary>
            /// Executes a V2 START RECORDS REQUEST command.
            /// Throws exception if command fails.
            /// </summary>
            /// <param name="modalityIdentifier">Modality for which records will be sent</param>
            /// <param name="sendContinuousResponses">If true, send responses continuously. If false, send only one response.</param>
            /// <param name="startingSequenceNumber">Sequence number of first record to be sent. If null, HearingInstrument will generate
            /// response containing highest sequence number, or else all available records if the device is from the factory.</param>
            /// <param name="numberOfRecordsToRead">Number of records to be returned or null. If null, HearingInstrument will respond with
            /// just one record and sequence number unless sendContinuousReponses is true.</param>
            public Task<int> StartRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier, bool sendContinuousResponses, uint? startingSequenceNumber, ushort? numberOfRecordsToRead, CancellationToken cancellationToken = default)
            {
                // Building the command before starting execution means the count validation throws
                // synchronously here rather than inside the returned task.
                var command = CreateCommand(modalityIdentifier, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead);
                // Unlike the other helpers in this class, this one forwards the caller's
                // cancellation token.
                return _commandProcessor.ExecuteCommandAsync(command, cancellationToken);
            }

            /// <inheritdoc/>
            public IPiccoloCommand<int> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool sendContinuousResponses, uint? startingSequenceNumber, ushort? numberOfRecordsToRead)
            {
                // Same rule as V1: the count is checked only when continuous responses are off,
                // and a null count skips the check.
                if(!sendContinuousResponses)
                {
                    ((int?)numberOfRecordsToRead)?.ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), 1, ushort.MaxValue);
                }
                // Same flattening as V1. A null starting number becomes flag false with sequence
                // 0, and a null count becomes 0.
                var internalCommand = _internalCommand.CreateCommand(modalityIdentifier, startingSequenceNumber.HasValue, sendContinuousResponses, startingSequenceNumber ?? default, numberOfRecordsToRead ?? default);

                // The wrapper keeps the internal request bytes but changes the decoded type to the
                // bare request id.
                return new WrappedCommand(internalCommand);
            }


            /// <summary>
            /// Adapter that forwards the service, lock requirement and command bytes, and decodes
            /// to an int request id.
            /// </summary>
            private class WrappedCommand : IPiccoloCommand<int>, ICanDecodeResponse<int>
            {
                private readonly IPiccoloCommand<IInternalMmStartRecordsRequestV2Response> _internalCommand;

                public WrappedCommand(IPiccoloCommand<IInternalMmStartRecordsRequestV2Response> internalCommand)
                {
                    _internalCommand = internalCommand;
                }

                public int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
                {
                    var response = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
                    // A non-Success return code throws InvalidOperationException, so any id
                    // returned to the caller comes from a start the device reported as successful.
                    if(response.ReturnCode != MmErrorCodes.Success)
                    {
                        throw new InvalidOperationException($"An error has occurred while starting the records request. Error code: {response.ReturnCode}");
                    }
                    // RequestId is the only field surfaced; the return code was consumed by the
                    // check above.
                    return response.RequestId;
                }

                /// <summary>
                /// The forwarded properties make the processor treat this wrapper exactly like the
                /// internal command when sending it.
                /// </summary>
                public PiccoloServiceType Service => _internalCommand.Service;

                public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;

                public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
            }
        }
    }
}
