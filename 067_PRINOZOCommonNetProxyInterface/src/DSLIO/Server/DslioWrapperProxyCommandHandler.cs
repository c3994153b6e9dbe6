/*
 * Serves DSLIO wrapper commands arriving on a stream, using a background thread started in the
 * constructor that runs CommandHandlerThreadProc from the base class. HandleCommand reads a
 * two-byte command id and passes it to HandleCommandPrivate, which switches on it. Each case first
 * reads the instance id, then its arguments in the order the client proxy writes them, and calls
 * the matching method on the wrapper for that id. Wrappers live in a dictionary and are created on
 * demand through the supplied factory, so the first command for an unknown id creates its wrapper;
 * dispose removes the entry. Results are turned into bytes inside HandleCommandAndSendResponse
 * delegates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Server;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.Common.NetProxyInterface.DSLIO.Server
{
    /// <summary>
    /// Handles commands for the DSLIO wrapper.
    /// </summary>
    internal class DslioWrapperProxyCommandHandler : DotNetProxyCommandHandlerBase
    {
        /// <summary>
        /// Checked between the two id bytes and after each command; once cancellation is requested,
        /// HandleCommand and HandleCommandPrivate return false.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Maps each client instance id to its wrapper. Entries are added by GetDslioWrapper and
        /// removed by DisposeInstance or the DslioDispose case.
        /// </summary>
        private readonly Dictionary<uint, IDslioManagedWrapper> _dslioWrappers = new Dictionary<uint, IDslioManagedWrapper>();
        private readonly IApplicationCache _applicationCache;
        /// <summary>
        /// Called the first time an id is used, and again if that id reappears after its wrapper
        /// was disposed and removed.
        /// </summary>
        private readonly Func<IDslioManagedWrapper> _createDslioManagedWrapperInstance;
        /// <summary>
        /// May be null; when set, it receives the name of each command id as it is read.
        /// </summary>
        private readonly Action<string> _logMessage;

        /// <summary>
        /// The name of the stream, for logging purposes.
        /// </summary>
        public string StreamName { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DslioWrapperProxyCommandHandler" /> class.
        /// </summary>
        public DslioWrapperProxyCommandHandler(Stream commandStream, string streamName, IApplicationCache applicationCache, Func<IDslioManagedWrapper> createDslioManagedWrapperInstance, Action<string> logMessage, CancellationToken cancellationToken)
            : base(commandStream)
        {
            LogCommandExceptionsBeforeSerializingToClient = true;
            StreamName = streamName;
            _cancellationToken = cancellationToken;
            _applicationCache = applicationCache;
            _createDslioManagedWrapperInstance = createDslioManagedWrapperInstance;
            _logMessage = logMessage;
            // The thread is started last so that every field it can reach is already assigned. As
            // a background thread, it does not keep the process running.
            new Thread(CommandHandlerThreadProc)
            {
                Name = "DslioWrapperCommandHandlerThread",
                IsBackground = true,
            }.Start();
        }

        /// <summary>
        /// Returns the wrapper for id, creating and storing one through the factory on a miss, so
        /// an unknown id is never reported. A repeated id gets the same instance back.
        /// </summary>
        private IDslioManagedWrapper GetDslioWrapper(uint id)
        {
            if (_dslioWrappers.TryGetValue(id, out var managedWrapper))
            {
                return managedWrapper;
            }

            managedWrapper = _createDslioManagedWrapperInstance();
            _dslioWrappers[id] = managedWrapper;
            return managedWrapper;
        }

        /// <summary>
        /// Disposes the instance with the given ID.
        /// </summary>
        /// <param name="instanceId">The instance identifier.</param>
        public void DisposeInstance(uint instanceId)
        {
            // ReSharper disable once PossibleNullReferenceException
            (GetDslioWrapper(instanceId) as IDisposable)?.Dispose();

            // Disposing an unknown id first creates a wrapper through GetDslioWrapper and then
            // disposes it. The entry is removed whether or not the wrapper is IDisposable, so the
            // next command with this id gets a fresh wrapper.
            _dslioWrappers.Remove(instanceId);
        }

        /// <summary>
        /// Reads a 4-byte count at i, then that many 8-byte doubles, advancing i past them. For a
        /// count of 3 at i = 10, doubles are read at 14, 22 and 30 and i ends at 38. A negative
        /// count makes the List constructor throw, and reading past the array end makes
        /// BitConverter throw.
        /// </summary>
        private static List<double> ReadDoubles(byte[] bytes, ref int i)
        {
            var count = BitConverter.ToInt32(bytes, i);
            i += 4;
            var list = new List<double>(count);
            for (var repeat = 0; repeat < count; repeat++)
            {
                list.Add(BitConverter.ToDouble(bytes, i));
                i += 8;
            }

            return list;
        }

        /// <summary>
        /// Same layout as ReadDoubles but with 4-byte ints: a count of 2 at i = 0 reads ints at 4
        /// and 8 and leaves i at 12.
        /// </summary>
        private static List<int> ReadInts(byte[] bytes, ref int i)
        {
            var count = BitConverter.ToInt32(bytes, i);
            i += 4;
            var list = new List<int>(count);
            for (var repeat = 0; repeat < count; repeat++)
            {
                list.Add(BitConverter.ToInt32(bytes, i));
                i += 4;
            }

            return list;
        }

        /// <summary>
        /// Reads the length prefix written by SerializeFittingFormulaOptionsToBytes and pulls
        /// exactly that many bytes. It then walks them with a single offset in the client's field
        /// order. Single-byte fields use offset++, which reads the byte and then advances, while
        /// list fields advance offset inside ReadDoubles and ReadInts. Bytes left after the last
        /// field are not checked.
        /// </summary>
        private static IFittingFormulaOptions DeserializeFittingFormulaOptionsFromStream(Stream stream, Enum commandId)
        {
            var serializedFittingFormulaOptionsLength = stream.ReadInt32(commandId);
            var serializedFittingFormulaOptions = stream.ReadAndVerifyBytes(commandId, serializedFittingFormulaOptionsLength);
            // A blank options object whose state is then filled from the entity by Deserialize.
            IFittingFormulaOptions fittingFormulaOptions = new FittingFormulaOptions(null, null);
            var entity = new FittingFormulaOptionsEntityV2();
            var offset = 0;
            entity.RealEarCouplerDifferenceType = (RealEarCouplerDifferenceType)serializedFittingFormulaOptions[offset++];
            entity.RealEarCouplerDifference = ReadDoubles(serializedFittingFormulaOptions, ref offset);
            entity.RealEarUnaidedGainType = (RealEarUnaidedGainType)serializedFittingFormulaOptions[offset++];
            entity.RealEarUnaidedGain = ReadDoubles(serializedFittingFormulaOptions, ref offset);
            entity.PatientType = (PatientType)serializedFittingFormulaOptions[offset++];
            entity.AudiometryType = (AudiometryType)serializedFittingFormulaOptions[offset++];
            entity.Frequencies = ReadInts(serializedFittingFormulaOptions, ref offset);
            entity.Thresholds = ReadDoubles(serializedFittingFormulaOptions, ref offset);
            // Any nonzero byte is taken as true.
            entity.IsAirBoneResponseEnabled = serializedFittingFormulaOptions[offset++] != 0;
            entity.AuditoryBrainstemResponseType = (AuditoryBrainstemResponseType)serializedFittingFormulaOptions[offset++];
            entity.RealEarCouplerDifferenceFrequencies = ReadInts(serializedFittingFormulaOptions, ref offset);
            entity.RealEarUnaidedGainFrequencies = ReadInts(serializedFittingFormulaOptions, ref offset);
            entity.NormalizedHearingLossToEstimatedHearingLossTransformLevelsIndBSPL = ReadDoubles(serializedFittingFormulaOptions, ref offset);
            entity.NormalizedHearingLossToEstimatedHearingLossTransformFrequenciesHz = ReadInts(serializedFittingFormulaOptions, ref offset);
            fittingFormulaOptions.Deserialize(entity);
            return fittingFormulaOptions;
        }

        /// <inheritdoc />
        protected override bool HandleCommand(Stream stream)
        {
            // ReadByte returns -1 at end of stream, and handling then stops by returning false.
            var first = stream.ReadByte();
            if (first < 0)
            {
                return false;
            }

            // Checked after each byte, so a stop request is noticed without reading further.
            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var second = stream.ReadByte();
            if (second < 0)
            {
                return false;
            }

            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // The two bytes form the id in the machine's byte order; on a little-endian machine,
            // bytes 5 and 0 give id 5.
            var commandId = (ProxyCommandId)BitConverter.ToUInt16(new[] { (byte)first, (byte)second }, 0);
            // Logged before dispatch, so a command that later throws still appears in the log.
            _logMessage?.Invoke($"{commandId}");
            return HandleCommandPrivate(commandId, stream);
        }

        /// <summary>
        /// Each case wraps its reads and the wrapper call in one HandleCommandAndSendResponse
        /// delegate. Delegates for query commands return the result as bytes, while the others
        /// return nothing.
        /// </summary>
        private bool HandleCommandPrivate(ProxyCommandId commandId, Stream stream)
        {
            switch (commandId)
            {
                case ProxyCommandId.DslioDispose:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        // Same steps as DisposeInstance: an unknown id gets a wrapper created only
                        // to be disposed, and the entry is removed either way.
                        var instanceId = stream.ReadUint32(commandId);
                        // ReSharper disable once PossibleNullReferenceException
                        (GetDslioWrapper(instanceId) as IDisposable)?.Dispose();
                        _dslioWrappers.Remove(instanceId);
                    });
                    break;

                case ProxyCommandId.DslioInitializeForTargetGeneration:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // The wrapper is looked up before the arguments are read, so on first use
                        // it is created even if reading the arguments then fails.
                        var target = GetDslioWrapper(instanceId);

                        var patientData = stream.ReadPatientData(commandId);
                        Style style = (Style)stream.ReadUint16(commandId);
                        // The options block sits between style and the spectra, where the client
                        // writes it.
                        var fittingFormulaOptions = DeserializeFittingFormulaOptionsFromStream(stream, commandId);
                        var realEarToCouplerInsert = stream.ReadSpectrum(commandId);
                        var airConductionThresholds = stream.ReadSpectrum(commandId);
                        var boneConductionThresholds = stream.ReadSpectrum(commandId);
                        var uncomfortableLevelThresholds = stream.ReadSpectrum(commandId);
                        target.InitializeForTargetGeneration(patientData, style, fittingFormulaOptions, realEarToCouplerInsert, airConductionThresholds, boneConductionThresholds, uncomfortableLevelThresholds);
                    });
                    break;

                case ProxyCommandId.DslioInitializeForMaximumOutputTargetGeneration:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var target = GetDslioWrapper(instanceId);

                        var patientData = stream.ReadPatientData(commandId);
                        Style style = (Style)stream.ReadUint16(commandId);
                        var fittingFormulaOptions = DeserializeFittingFormulaOptionsFromStream(stream, commandId);
                        var realEarToCouplerDifference = stream.ReadSpectrum(commandId);
                        var airConductionThresholds = stream.ReadSpectrum(commandId);
                        var boneConductionThresholds = stream.ReadSpectrum(commandId);
                        var uncomfortableLevelThresholds = stream.ReadSpectrum(commandId);
                        target.InitializeForMaximumOutputTargetGeneration(patientData, style, fittingFormulaOptions, realEarToCouplerDifference, airConductionThresholds, boneConductionThresholds, uncomfortableLevelThresholds);
                    });
                    break;

                case ProxyCommandId.DslioInitializeForThresholdsAndUcls:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var target = GetDslioWrapper(instanceId);

                        var patientData = stream.ReadPatientData(commandId);
                        Style style = (Style)stream.ReadUint16(commandId);
                        // Known connector names map back to their shared static instances by
                        // exact, case-sensitive comparison. Any other name becomes a new
                        // BteConnector carrying that name.
                        var bteConnectorString = stream.ReadString(commandId);
                        BteConnector bteConnector;
                        if (string.Equals(bteConnectorString, BteConnector.AdultEarhook.Name, StringComparison.Ordinal))
                        {
                            bteConnector = BteConnector.AdultEarhook;
                        }
                        else if (string.Equals(bteConnectorString, BteConnector.PediatricEarhook.Name, StringComparison.Ordinal))
                        {
                            bteConnector = BteConnector.PediatricEarhook;
                        }
                        else if (string.Equals(bteConnectorString, BteConnector.ThinTube.Name, StringComparison.Ordinal))
                        {
                            bteConnector = BteConnector.ThinTube;
                        }
                        else
                        {
                            bteConnector = new BteConnector(bteConnectorString);
                        }
                        var fittingFormulaOptions = DeserializeFittingFormulaOptionsFromStream(stream, commandId);
                        var realEarToCouplerDifference = stream.ReadSpectrum(commandId);
                        var insertRealEarCouplerDifference = stream.ReadSpectrum(commandId);
                        var airConductionThresholds = stream.ReadSpectrum(commandId);
                        var boneConductionThresholds = stream.ReadSpectrum(commandId);
                        var uncomfortableLevelThresholds = stream.ReadSpectrum(commandId);
                        target.InitializeForThresholdsAndUcls(patientData, style, bteConnector, fittingFormulaOptions, realEarToCouplerDifference, insertRealEarCouplerDifference, airConductionThresholds, boneConductionThresholds, uncomfortableLevelThresholds);
                    });
                    break;

                case ProxyCommandId.DslioSetLtassToUserDefined:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // The bool is read only after the instance id, the order in which the
                        // client writes them.
                        GetDslioWrapper(instanceId)?.SetLtassToUserDefined(stream.ReadBool(commandId));
                    });
                    break;

                case ProxyCommandId.DslioSetSpeechInputLtass:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        GetDslioWrapper(instanceId)?.SetSpeechInputLtass(stream.ReadSpectrum(commandId));
                    });
                    break;

                case ProxyCommandId.DslioSetCompressionThreshold:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        GetDslioWrapper(instanceId)?.SetCompressionThreshold(stream.ReadSpectrum(commandId));
                    });
                    break;

                case ProxyCommandId.DslioCalculateTarget:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // The result spectrum becomes the reply bytes that the client's
                        // CalculateTarget reads with ReadSpectrum.
                        return (GetDslioWrapper(instanceId)?.CalculateTarget(stream.ReadInt32(commandId))).ToBytes();
                    });
                    break;

                case ProxyCommandId.DslioGetUncomfortableLevelThresholds:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var managedWrapper = GetDslioWrapper(instanceId);
                        // One byte, matching the client's single-byte coupler mode.
                        var couplerMode = (CouplerMode)stream.ReadSingleByte(commandId);
                        var measuredUncomfortableLevelThresholds = stream.ReadSpectrum(commandId);
                        return managedWrapper.GetUncomfortableLevelThresholds(couplerMode, measuredUncomfortableLevelThresholds).ToBytes();
                    });
                    break;

                case ProxyCommandId.DslioGetSplThresholds:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var managedWrapper = GetDslioWrapper(instanceId);
                        var couplerMode = (CouplerMode)stream.ReadSingleByte(commandId);
                        var inputAudiogramSpectrum = stream.ReadSpectrum(commandId);
                        // Style is read after the spectrum for this command, unlike the initialize
                        // commands.
                        var style = (Style)stream.ReadUint16(commandId);
                        return managedWrapper.GetSplThresholds(couplerMode, inputAudiogramSpectrum, style).ToBytes();
                    });
                    break;

                case ProxyCommandId.DslioGetRawCompressionThresholds:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // No arguments follow the instance id.
                        return (GetDslioWrapper(instanceId)?.GetRawCompressionThresholds()).ToBytes();
                    });
                    break;

                case ProxyCommandId.DslioIsValidLevel:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // Reads exactly 8 bytes, the size of the double the client sends, and
                        // converts them in machine byte order.
                        var value = BitConverter.ToDouble(stream.ReadAndVerifyBytes(commandId, 8), 0);
                        // The bool reply is the single byte produced by BitConverter.GetBytes,
                        // read by the client with ReadBool.
                        return BitConverter.GetBytes(GetDslioWrapper(instanceId).IsValidLevel(value));
                    });
                    break;

                default:
                    // Ids without a case here throw instead of being skipped.
                    throw new ArgumentOutOfRangeException(nameof(commandId), commandId, null);
            }
            // True while no cancellation is requested and false afterwards, matching the false
            // exits in HandleCommand.
            return !_cancellationToken.IsCancellationRequested;
        }
    }
}
