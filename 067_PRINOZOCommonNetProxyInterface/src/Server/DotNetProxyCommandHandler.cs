/*
 * Serves a proxy that reads two-byte command ids from a command stream and answers each one on the
 * same stream. Run drives the base loop, HandleCommand decodes each id, and HandleCommandPrivate
 * dispatches it through HandleCommandAndSendResponse, which writes either success or a serialized
 * exception. The Initialize commands for Speedport, NoahLink wired, DSLIO and HiPro each open a
 * named side stream through createStream and build a sub-handler that later commands reuse. Log
 * entries go out as events on the event stream. A linked cancellation source ends the loop when
 * Shutdown arrives or the client process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.DSLIO.Server;
using PRINOZO.Common.NetProxyInterface.Events;
using PRINOZO.Common.NetProxyInterface.HiPro.Server;
using PRINOZO.Common.NetProxyInterface.NoahLinkWired.Server;
using PRINOZO.Common.NetProxyInterface.Speedport.Server;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.Common.NetProxyInterface.Server
{
    public class DotNetProxyCommandHandler : DotNetProxyCommandHandlerBase
    {
        private readonly Func<ISpeedPortProgrammer> _createSpeedportProgrammerInstance;
        private readonly Func<II2CProtocol> _createSpeedportI2CProtocolInstance;
        private readonly Func<INoahLinkI2C2Controller> _createNoahLinkI2C2ControllerInstance;
        private readonly Func<IHiProWrapper> _connectHiProWrapper;
        private readonly IApplicationCache _applicationCache;
        private readonly CreateStreamCallback _createStream;
        private readonly Func<NoahLinkWiredProgrammerInfo[]> _enumerateNoahlinkProgrammers;
        private readonly Func<IDslioManagedWrapper> _createDslioManagedWrapperInstance;
        private readonly Stream _eventStream;
        private readonly Action<string> _logMessage;
        /// <summary>
        /// These stay null until their Initialize command runs once. After that, a repeated
        /// Initialize answers with the existing StreamName, and the Remove/Dispose commands call
        /// into the handler only when it is not null.
        /// </summary>
        private SpeedportProxyCommandHandler _speedportProxyCommandHandler;
        private NoahLinkControllerProxyCommandHandler _noahLinkProxyCommandHandler;
        private DslioWrapperProxyCommandHandler _dslioWrapperProxyCommandHandler;
        private HiProProxyCommandHandler _hiProProxyCommandHandler;
        /// <summary>
        /// Linked to the token passed in, so it is cancelled either by the caller's token or by
        /// ExitProcess. HandleCommand and HandleCommandPrivate check it between steps, and each
        /// sub-handler receives its token.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public DotNetProxyCommandHandler(IApplicationCache applicationCache,
            Stream commandStream,
            CreateStreamCallback createStream,
            Func<ISpeedPortProgrammer> createSpeedportProgrammerInstance,
            Func<II2CProtocol> createSpeedportI2CProtocolInstance,
            Func<NoahLinkWiredProgrammerInfo[]> enumerateNoahlinkProgrammers,
            Func<INoahLinkI2C2Controller> createNoahLinkI2C2ControllerInstance,
            Func<IDslioManagedWrapper> createDslioManagedWrapperInstance,
            Func<IHiProWrapper> createHiProWrapperInstance,
            Stream eventStream,
            Action<string> logMessage,
            CancellationToken cancellationToken)
            : base(commandStream)
        {
            // Routes log entries through ProxyLogConsumer to the event stream. Exceptions raised
            // during log delivery go to HandleLoggingException, which discards them.
            LogDispatcher.Start(HandleLoggingException, new ProxyLogConsumer(eventStream));
            _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // Only these four factories are checked with ThrowIfNull; the remaining arguments are
            // stored as given. _logMessage is always invoked with ?., so it may be null.
            _createSpeedportProgrammerInstance = createSpeedportProgrammerInstance.ThrowIfNull(nameof(createSpeedportProgrammerInstance));
            _createSpeedportI2CProtocolInstance = createSpeedportI2CProtocolInstance.ThrowIfNull(nameof(createSpeedportI2CProtocolInstance));
            _createNoahLinkI2C2ControllerInstance = createNoahLinkI2C2ControllerInstance.ThrowIfNull(nameof(createNoahLinkI2C2ControllerInstance));
            _connectHiProWrapper = createHiProWrapperInstance.ThrowIfNull(nameof(createHiProWrapperInstance));

            _applicationCache = applicationCache;
            _createStream = createStream;
            _enumerateNoahlinkProgrammers = enumerateNoahlinkProgrammers;
            _createDslioManagedWrapperInstance = createDslioManagedWrapperInstance;
            _eventStream = eventStream;
            _logMessage = logMessage;
        }

        /// <summary>
        /// Runs the command loop synchronously on the calling thread. It returns once HandleCommand
        /// reports false, or leaves through an exception such as the ArgumentOutOfRangeException
        /// raised for an unknown command id.
        /// </summary>
        public void Run()
        {
            CommandHandlerThreadProc(null);
        }

        /// <summary>
        /// Turns each log entry into a LogEntry proxy event and sends it on the stream given at
        /// construction.
        /// </summary>
        class ProxyLogConsumer : ILogConsumer
        {
            private readonly Stream _stream;

            public ProxyLogConsumer(Stream stream)
            {
                _stream = stream;
            }

            public void ProcessLogEntry(LogEntry logEntry)
            {
                // Event payload, in order: one severity byte, then the category and the message as
                // stream bytes, then DateTime.ToBinary as 8 bytes, then the offset's ticks as 8
                // bytes. Both 8-byte values are in the machine's byte order from BitConverter.
                var logEvent = new ProxyEvent(ProxyEventId.LogEntry);
                logEvent.Add((byte)logEntry.Severity);
                logEvent.AddRange(logEntry.Category.ConvertStringToStreamBytes());
                logEvent.AddRange(logEntry.Message.ConvertStringToStreamBytes());
                logEvent.AddRange(BitConverter.GetBytes(logEntry.UtcTimeStamp.DateTime.ToBinary()));
                logEvent.AddRange(BitConverter.GetBytes(logEntry.UtcTimeStamp.Offset.Ticks));
                logEvent.Send(_stream);
            }
        }

        /// <summary>
        /// Discards every exception passed to it by the log dispatcher.
        /// </summary>
        private static void HandleLoggingException(Exception ex)
        {
            // ignore it
        }

        /// <summary>
        /// Subscribed by the Initialize command, so the proxy shuts itself down once the client
        /// process whose id was sent exits.
        /// </summary>
        private void ClientProcessOnExited(object sender, EventArgs e)
        {
            ExitProcess();
        }

        /// <summary>
        /// Cancels first so the loop and any sub-handler watching the token see the request, then
        /// kills the current process. A failure to kill is swallowed, which leaves cancellation to
        /// stop the loop.
        /// </summary>
        private void ExitProcess()
        {
            _cancellationTokenSource.Cancel();
            try { Process.GetCurrentProcess().Kill(); } catch { }
        }

        /// <summary>
        /// Returns false, which ends the loop, when the stream ends before either byte (ReadByte
        /// gives -1) or when cancellation was requested after a byte was read.
        /// </summary>
        protected override bool HandleCommand(Stream stream)
        {
            stream.ThrowIfNull(nameof(stream));
            var command1Byte = stream.ReadByte();
            if (command1Byte < 0)
            {
                return false;
            }

            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                return false;
            }

            var command2Byte = stream.ReadByte();
            if (command2Byte < 0)
            {
                return false;
            }

            if (_cancellationTokenSource.Token.IsCancellationRequested)
            {
                return false;
            }

            // BitConverter uses the machine's byte order, so on a little-endian machine the first
            // byte is the low byte: bytes 0x05, 0x01 give 0x0105, which is 261.
            var commandId = (ProxyCommandId)BitConverter.ToUInt16(new[] { (byte)command1Byte, (byte)command2Byte }, 0);
            // Logs the enum name of each command before dispatch, or the plain number when the id
            // is not a defined member.
            _logMessage?.Invoke($"{commandId}");

            return HandleCommandPrivate(commandId, stream);
        }

        /// <summary>
        /// Returns false once cancellation is requested, so Shutdown (through ExitProcess) or a
        /// client exit during a command ends the loop. An unknown id throws instead of replying.
        /// </summary>
        private bool HandleCommandPrivate(ProxyCommandId commandId, Stream stream)
        {
            switch (commandId)
            {
                case ProxyCommandId.Initialize:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        // Payload: the client's process id as an Int32, then one log-level byte.
                        // If no process has that id, GetProcessById throws and an error reply is
                        // sent instead of success.
                        var parentPid = stream.ReadInt32(commandId);
                        var parentProcess = Process.GetProcessById(parentPid);
                        // Exited only fires when EnableRaisingEvents is true.
                        parentProcess.EnableRaisingEvents = true;
                        parentProcess.Exited += ClientProcessOnExited;
                        var loggingLevel = (LogLevel)stream.ReadSingleByte(commandId);
                        ((Logger)Logger.Common()).SetLogLevel(loggingLevel);
                    });
                    break;

                case ProxyCommandId.Shutdown:
                    // ExitProcess cancels the token, so if the process is still running after the
                    // reply, HandleCommandPrivate returns false and the loop stops.
                    HandleCommandAndSendResponse(stream, ExitProcess);
                    break;

                case ProxyCommandId.InitializeSpeedport:
                    // On the first call, the lambda reads the instance id, opens a "Speedport"
                    // side stream keyed by this process's id, and replies with the stream's name.
                    // The captured locals carry the results out of the lambda.
                    if (_speedportProxyCommandHandler == null)
                    {
                        uint instanceId = 0u;
                        Action waitForStreamConnection = null;
                        string streamName = string.Empty;
                        Stream spStream = null;
                        HandleCommandAndSendResponse(stream, () =>
                        {
                            instanceId = stream.ReadUint32(commandId);
                            var parentPid = Process.GetCurrentProcess().Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            var (spStreamName, st, waitForSpConnection) = _createStream(parentPid, "Speedport", false);
                            waitForStreamConnection = waitForSpConnection;
                            streamName = spStreamName;
                            spStream = st;
                            return spStreamName.ConvertStringToStreamBytes();
                        });

                        // Invoked only after the reply carrying the stream name has been written,
                        // since the client learns the name from that reply. It stays null if the
                        // lambda threw before assigning it.
                        waitForStreamConnection?.Invoke();
                        // Only the Speedport handler receives the instance id read from the
                        // payload; the other Initialize commands read that value and discard it.
                        _speedportProxyCommandHandler = new SpeedportProxyCommandHandler(
                            streamName,
                            instanceId,
                            spStream,
                            _createSpeedportProgrammerInstance,
                            _createSpeedportI2CProtocolInstance,
                            _logMessage,
                            _cancellationTokenSource.Token);
                    }
                    else
                    {
                        // On a repeated Initialize the payload is read and the existing stream
                        // name is sent in the same reply format as the first call.
                        HandleCommandAndSendResponse(stream, () =>
                        {
                            stream.ReadUint32(commandId);
                            return _speedportProxyCommandHandler.StreamName.ConvertStringToStreamBytes();
                        });
                    }

                    break;

                case ProxyCommandId.NoahLinkWiredEnumerateDevices:
                    HandleCommandAndSendResponse(
                        stream,
                        () =>
                        {
                            // Reply after the success byte: one count byte, then for each
                            // programmer its name and serial number as stream bytes and its
                            // ComPort via BitConverter. For example, two programmers give a first
                            // byte of 2 followed by two such records.
                            var list = new List<byte>(1);
                            var programmers = _enumerateNoahlinkProgrammers();
                            list.Add((byte)(programmers.Length));
                            for (byte index = 0; index < programmers.Length; index++)
                            {
                                var p = programmers[index];
                                list.AddRange(p.Name.ConvertStringToStreamBytes());
                                list.AddRange(p.SerialNumber.ConvertStringToStreamBytes());
                                list.AddRange(BitConverter.GetBytes(p.ComPort));
                            }

                            return list.ToArray();
                        });
                    break;

                case ProxyCommandId.InitializeNoahLinkWired:
                    // Follows the InitializeSpeedport pattern with a "NoahlinkWired" side stream,
                    // and this handler also gets the event stream. A repeated call still consumes
                    // the four-byte instance id so the next command id is read from the right
                    // position.
                    if (_noahLinkProxyCommandHandler == null)
                    {
                        Action waitForStreamConnection = null;
                        string streamName = string.Empty;
                        Stream nlStream = null;
                        HandleCommandAndSendResponse(
                            stream,
                            () =>
                            {
                                // instanceId
                                stream.ReadUint32(commandId);
                                var parentPid = Process.GetCurrentProcess().Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                var (noahlinkWiredStreamName, st, waitForSpConnection) = _createStream(parentPid, "NoahlinkWired", false);
                                waitForStreamConnection = waitForSpConnection;
                                streamName = noahlinkWiredStreamName;
                                nlStream = st;
                                return noahlinkWiredStreamName.ConvertStringToStreamBytes();
                            });

                        waitForStreamConnection?.Invoke();
                        _noahLinkProxyCommandHandler = new NoahLinkControllerProxyCommandHandler(
                            streamName,
                            nlStream,
                            _eventStream,
                            _createNoahLinkI2C2ControllerInstance,
                            _logMessage,
                            _cancellationTokenSource.Token);
                    }
                    else
                    {
                        HandleCommandAndSendResponse(stream, () =>
                        {
                            stream.ReadUint32(commandId);
                            return _noahLinkProxyCommandHandler.StreamName.ConvertStringToStreamBytes();
                        });
                    }

                    break;

                case ProxyCommandId.RemoveNoahLinkWiredInstance:
                    HandleCommandAndSendResponse(
                        stream,
                        () =>
                        {
                            var instanceId = stream.ReadUint32(commandId);
                            // When no NoahLink handler exists yet, this does nothing and success
                            // is still replied.
                            _noahLinkProxyCommandHandler?.RemoveInstance(instanceId);
                        });
                    break;

                case ProxyCommandId.InitializeDslioWrapper:
                    // Follows the same pattern with a "DslioWrapper" side stream. The handler's
                    // constructor takes the stream before its name and also receives the
                    // application cache.
                    if (_dslioWrapperProxyCommandHandler == null)
                    {
                        Action waitForStreamConnection = null;
                        string streamName = string.Empty;
                        Stream dslioStream = null;
                        HandleCommandAndSendResponse(
                            stream,
                            () =>
                            {
                                // instanceId
                                stream.ReadUint32(commandId);
                                var parentPid = Process.GetCurrentProcess().Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                var (dslioStreamName, st, waitForSpConnection) = _createStream(parentPid, "DslioWrapper", false);
                                waitForStreamConnection = waitForSpConnection;
                                streamName = dslioStreamName;
                                dslioStream = st;
                                return dslioStreamName.ConvertStringToStreamBytes();
                            });

                        waitForStreamConnection?.Invoke();
                        _dslioWrapperProxyCommandHandler = new DslioWrapperProxyCommandHandler(
                            dslioStream,
                            streamName,
                            _applicationCache,
                            _createDslioManagedWrapperInstance,
                            _logMessage,
                            _cancellationTokenSource.Token);
                    }
                    else
                    {
                        HandleCommandAndSendResponse(stream, () =>
                        {
                            stream.ReadUint32(commandId);
                            return _dslioWrapperProxyCommandHandler.StreamName.ConvertStringToStreamBytes();
                        });
                    }

                    break;

                case ProxyCommandId.DslioDispose:
                    HandleCommandAndSendResponse(
                        stream,
                        () =>
                        {
                            var instanceId = stream.ReadUint32(commandId);
                            // As with RemoveNoahLinkWiredInstance, a missing handler means no
                            // call, and success is still replied.
                            _dslioWrapperProxyCommandHandler?.DisposeInstance(instanceId);
                        });
                    break;


                case ProxyCommandId.InitializeHiPro:
                    // Follows the same pattern with a "HiPro" side stream, passing the factory
                    // given as createHiProWrapperInstance.
                    if (_hiProProxyCommandHandler == null)
                    {
                        Action waitForStreamConnection = null;
                        string streamName = string.Empty;
                        Stream hpStream = null;
                        HandleCommandAndSendResponse(
                            stream,
                            () =>
                            {
                                // instanceId
                                stream.ReadUint32(commandId);
                                var parentPid = Process.GetCurrentProcess().Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                var (hiProStreamName, st, waitForSpConnection) = _createStream(parentPid, "HiPro", false);
                                waitForStreamConnection = waitForSpConnection;
                                streamName = hiProStreamName;
                                hpStream = st;
                                return hiProStreamName.ConvertStringToStreamBytes();
                            });

                        waitForStreamConnection?.Invoke();
                        _hiProProxyCommandHandler = new HiProProxyCommandHandler(
                            streamName,
                            hpStream,
                            _connectHiProWrapper,
                            _logMessage,
                            _cancellationTokenSource.Token);
                    }
                    else
                    {
                        HandleCommandAndSendResponse(stream, () =>
                        {
                            stream.ReadUint32(commandId);
                            return _hiProProxyCommandHandler.StreamName.ConvertStringToStreamBytes();
                        });
                    }

                    break;

                case ProxyCommandId.HiProDispose:
                    HandleCommandAndSendResponse(
                        stream,
                        () =>
                        {
                            var instanceId = stream.ReadUint32(commandId);
                            // When no HiPro handler exists, nothing is disposed and success is
                            // still replied.
                            _hiProProxyCommandHandler?.DisposeInstance(instanceId);
                        });
                    break;

                default:
                    // Thrown outside HandleCommandAndSendResponse, so no reply is written and the
                    // exception propagates out of HandleCommand and Run.
                    throw new ArgumentOutOfRangeException(nameof(commandId), commandId, null);
            }

            return !_cancellationTokenSource.Token.IsCancellationRequested;
        }
    }
}
