/*
 * Serves the server end of a proxy link, forwarding byte-encoded commands to Speedport programmer
 * and I2C protocol objects. The constructor starts a background thread on the base class's
 * CommandHandlerThreadProc. HandleCommand, the override, reads a two-byte command id from the
 * stream and passes it to HandleCommandPrivate, which reads that command's arguments in a fixed
 * order, calls the matching object and packs any result into bytes for
 * HandleCommandAndSendResponse. Each payload starts with a 32-bit instance id that picks, or
 * lazily creates through the injected factories, an object kept in one of two per-id dictionaries.
 * Cancellation is checked between the id bytes and after each command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Server;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Enums;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;

namespace PRINOZO.Common.NetProxyInterface.Speedport.Server
{
    /// <summary>
    /// Handles command sent from the matching proxy object in end-user environment
    /// </summary>
    internal class SpeedportProxyCommandHandler : DotNetProxyCommandHandlerBase
    {
        public string StreamName { get; }
        public uint InstanceId { get; }
        /// <summary>
        /// Read only, never cancelled here; checked while reading a command id and again after each
        /// command to decide whether handling goes on.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// One programmer per instance id, filled on first use by GetSpeedportProgrammer; entries
        /// are never removed, so an id keeps its object for the handler's lifetime.
        /// </summary>
        private readonly Dictionary<uint, ISpeedPortProgrammer> _speedPortProgrammers = new Dictionary<uint, ISpeedPortProgrammer>();
        /// <summary>
        /// Kept apart from the programmer map, so the same id number yields one programmer and one
        /// I2C protocol that are distinct objects.
        /// </summary>
        private readonly Dictionary<uint, II2CProtocol> _speedportI2cProtocols = new Dictionary<uint, II2CProtocol>();
        private readonly Action<string> _logMessage;
        /// <summary>
        /// Called once per new instance id; each call is expected to return a fresh programmer that
        /// is then cached under that id.
        /// </summary>
        private readonly Func<ISpeedPortProgrammer> _createSpeedportProgrammerInstance;
        private readonly Func<II2CProtocol> _createSpeedportI2CProtocolInstance;

        public SpeedportProxyCommandHandler(
            string streamName,
            uint instanceId,
            Stream stream,
            Func<ISpeedPortProgrammer> createSpeedportProgrammerInstance,
            Func<II2CProtocol>createSpeedportI2CProtocolInstance,
            Action<string> logMessage,
            CancellationToken cancellationToken
            ) : base(stream)
        {
            _cancellationToken = cancellationToken;
            _logMessage = logMessage;
            StreamName = streamName;
            InstanceId = instanceId;

            // Both factories go through ThrowIfNull before storing, unlike the log callback, which
            // may be null and is invoked with ?. later.
            _createSpeedportProgrammerInstance = createSpeedportProgrammerInstance.ThrowIfNull(nameof(createSpeedportProgrammerInstance));
            _createSpeedportI2CProtocolInstance = createSpeedportI2CProtocolInstance.ThrowIfNull(nameof(createSpeedportI2CProtocolInstance));

            // The thread is created only after every field has its value (field initializers run
            // before the constructor body), because command handling may begin as soon as Start
            // returns.
            var thread = new Thread(CommandHandlerThreadProc)
            {
                Name = "SpeedportCommandHandlerThread",
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Lazy lookup: the first request for an id, say 7, calls the factory and stores the result
        /// under 7; every later request for 7 returns that same object.
        /// </summary>
        public ISpeedPortProgrammer GetSpeedportProgrammer(uint id)
        {
            if (!_speedPortProgrammers.TryGetValue(id, out var programmer))
            {
                programmer = _createSpeedportProgrammerInstance();
                _speedPortProgrammers[id] = programmer;
            }

            return programmer;
        }

        /// <summary>
        /// Same lazy pattern as GetSpeedportProgrammer, but drawing from the I2C protocol factory
        /// and map.
        /// </summary>
        public II2CProtocol GetSpeedportI2CProtocol(uint id)
        {
            if (!_speedportI2cProtocols.TryGetValue(id, out var protocol))
            {
                protocol = _createSpeedportI2CProtocolInstance();
                _speedportI2cProtocols[id] = protocol;
            }

            return protocol;
        }

        /// <summary>
        /// Reads one command id and dispatches it; returns false without dispatching when the
        /// stream has ended or cancellation is requested.
        /// </summary>
        protected override bool HandleCommand(Stream stream)
        {
            // ReadByte returns -1 at end of stream, so a negative value means no command arrived.
            var b = stream.ReadByte();
            if (b < 0)
            {
                return false;
            }

            // Checked between the two id bytes so a cancellation seen after the first byte stops
            // before reading the second.
            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            var c = stream.ReadByte();
            if (c < 0)
            {
                return false;
            }

            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // The two bytes are joined with BitConverter, so their order follows the host's
            // endianness; on a little-endian host bytes 0x05, 0x01 give 0x0105, which is 261.
            var commandId = (ProxyCommandId)BitConverter.ToUInt16(new[] { (byte)b, (byte)c }, 0);
            _logMessage?.Invoke($"{commandId}");
            return HandleCommandPrivate(commandId, stream);
        }

        /// <summary>
        /// Each case hands a lambda to HandleCommandAndSendResponse; lambdas that return bytes
        /// produce a reply payload, while those without a return value only perform the call.
        /// Arguments must be read in exactly the order shown, since they are consumed straight from
        /// the stream.
        /// </summary>
        private bool HandleCommandPrivate(ProxyCommandId commandId, Stream stream)
        {
            switch (commandId)
            {
                #region SpeedportProgrammerCommands
                // Loopback payload: instance id, string, 16-bit length, then that many bytes; the
                // length is passed on to LoopBack together with the buffer.
                case ProxyCommandId.SpeedPortLoopBack:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var str = stream.ReadString(commandId);
                        var buflen = (int)stream.ReadUint16(commandId);
                        var buf = stream.ReadAndVerifyBytes(commandId, buflen);
                        return GetSpeedportProgrammer(instanceId).LoopBack(str, (ushort)buflen, buf);
                    });
                    break;

                case ProxyCommandId.SpeedPortLogin:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        var loginHandle = GetSpeedportProgrammer(instanceId).Login(magicKey);
                        // The login handle goes back as its raw BitConverter bytes; later commands
                        // send it back as a 32-bit value.
                        return BitConverter.GetBytes(loginHandle);
                    });
                    break;

                case ProxyCommandId.SpeedPortLogout:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).Logout(loginHandle));
                    });
                    break;

                case ProxyCommandId.SpeedPortLoggedIn:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).LoggedIn(loginHandle));
                    });
                    break;

                case ProxyCommandId.SpeedPortAnyLoggedIn:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).AnyLoggedIn(magicKey));
                    });
                    break;

                // Reply layout is result code byte, logged-in flag byte, then the bytes of
                // LoginHandle.
                case ProxyCommandId.SpeedPortGetStatus:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var buflen = stream.ReadUint32(commandId);
                        var status = GetSpeedportProgrammer(instanceId).GetStatus(buflen);
                        var resultCode = status.ResultCode;
                        var loggedInFlag = status.LoggedInFlag;
                        var loginHandle = BitConverter.GetBytes(status.LoginHandle);
                        // Capacity is sized for the two flag bytes plus the handle bytes so the
                        // list does not grow while being filled.
                        var retval = new List<byte>(2 + loginHandle.Length) { resultCode, loggedInFlag };
                        retval.AddRange(loginHandle);
                        return retval.ToArray();
                    });
                    break;

                case ProxyCommandId.SpeedPortGetEmbeddedSoftwareVersion:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        var embeddedSoftwareVersion = GetSpeedportProgrammer(instanceId).GetEmbeddedSoftwareVersion(magicKey);
                        // Strings are returned through ConvertStringToStreamBytes, the same
                        // encoding the other string replies here use.
                        return embeddedSoftwareVersion.ConvertStringToStreamBytes();
                    });
                    break;

                case ProxyCommandId.SpeedPortGetHardwareVersion:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        var hwVersion = GetSpeedportProgrammer(instanceId).GetHardwareVersion(magicKey);
                        return hwVersion.ConvertStringToStreamBytes();
                    });
                    break;

                case ProxyCommandId.SpeedPortGetMaxMsgSize:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).GetMaxMsgSize(magicKey));
                    });
                    break;

                case ProxyCommandId.SpeedPortPing:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).Ping(loginHandle));
                    });
                    break;

                case ProxyCommandId.SpeedPortReset:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).Reset(magicKey));
                    });
                    break;

                case ProxyCommandId.SpeedPortDetectProgrammer:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).DetectProgrammer());
                    });
                    break;

                // The data length here is a 32-bit value cast to int; a value of 0x80000000 or
                // more turns negative and makes ReadDataOfLength throw before any data is read.
                case ProxyCommandId.SpeedPortWriteEeprom:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var addr = stream.ReadUint16(commandId);
                        var buflen = (int)stream.ReadUint32(commandId);
                        // Read in chunks through ReadDataOfLength because the 32-bit length can be
                        // far larger than a single buffer.
                        var buf = ReadDataOfLength(stream, commandId, buflen);
                        GetSpeedportProgrammer(instanceId).WriteEeprom(loginHandle, addr, buf);
                    });
                    break;

                // The request length is 16 bits, but the reply is prefixed with the returned
                // array's length as a 4-byte int, so 16 bytes read produce a 20-byte reply.
                case ProxyCommandId.SpeedPortReadEeprom:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var addr = stream.ReadUint16(commandId);
                        var buflen = stream.ReadUint16(commandId);
                        var buf = GetSpeedportProgrammer(instanceId).ReadEeprom(loginHandle, addr, buflen);
                        var bufLength = BitConverter.GetBytes(buf.Length);
                        var retVal = new List<byte>(bufLength.Length + buf.Length);
                        retVal.AddRange(bufLength);
                        retVal.AddRange(buf);
                        return retVal.ToArray();
                    });
                    break;

                case ProxyCommandId.SpeedPortUpdateFirmwareIfOutOfDate:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var firmwareVersion = stream.ReadString(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).UpdateFirmwareIfOutOfDate(loginHandle, firmwareVersion));
                    });
                    break;

                case ProxyCommandId.SpeedPortCommitFirmware:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var secondsToRun = stream.ReadUint16(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).CommitFirmware(loginHandle, secondsToRun));
                    });
                    break;

                case ProxyCommandId.SpeedPortSetSerialNumber:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var addr = stream.ReadUint16(commandId);
                        var buflen = (int)stream.ReadUint32(commandId);
                        var buf = ReadDataOfLength(stream, commandId, buflen);
                        GetSpeedportProgrammer(instanceId).SetSerialNumber(loginHandle, addr, buf);
                    });
                    break;

                // Same wire layout as SetSerialNumber; only the programmer method that is called
                // differs.
                case ProxyCommandId.SpeedPortSetSerialNumberForUnitTest:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var addr = stream.ReadUint16(commandId);
                        var buflen = (int)stream.ReadUint32(commandId);
                        var buf = ReadDataOfLength(stream, commandId, buflen);
                        GetSpeedportProgrammer(instanceId).SetSerialNumberForUnitTest(loginHandle, addr, buf);
                    });
                    break;

                case ProxyCommandId.SpeedPortGetSerialNumber:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        return GetSpeedportProgrammer(instanceId).GetSerialNumber(magicKey).ConvertStringToStreamBytes();
                    });
                    break;

                case ProxyCommandId.SpeedPortLedAction:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        // The bytes are cast directly to LEDSide and LEDAction, so values with no
                        // named member are passed through unchanged.
                        var side = (LEDSide)stream.ReadSingleByte(commandId);
                        var action = (LEDAction)stream.ReadSingleByte(commandId);
                        GetSpeedportProgrammer(instanceId).LedAction(loginHandle, side, action);
                    });
                    break;

                case ProxyCommandId.SpeedPortSetEEPROMI2CAddresses:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        // Three single-byte device addresses follow the login handle, in the order
                        // they are handed to SetEEPROMI2CAddresses.
                        var deviceAddress0 = stream.ReadSingleByte(commandId);
                        var deviceAddress1 = stream.ReadSingleByte(commandId);
                        var deviceAddress2 = stream.ReadSingleByte(commandId);
                        GetSpeedportProgrammer(instanceId).SetEEPROMI2CAddresses(loginHandle, deviceAddress0, deviceAddress1, deviceAddress2);
                    });
                    break;

                case ProxyCommandId.SpeedPortGetDevicePath:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        return GetSpeedportProgrammer(instanceId).GetDevicePath(loginHandle).ConvertStringToStreamBytes();
                    });
                    break;

                case ProxyCommandId.SpeedPortInitializeEEPROM:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).InitializeEEPROM(loginHandle));
                    });
                    break;

                case ProxyCommandId.SpeedPortEnableBootloaderUpgrade:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).EnableBootloaderUpgrade(loginHandle));
                    });
                    break;

                case ProxyCommandId.SpeedPortFlush:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var magicKey = stream.ReadString(commandId);
                        return BitConverter.GetBytes(GetSpeedportProgrammer(instanceId).Flush(magicKey));
                    });
                    break;

                case ProxyCommandId.SpeedPortIgnoreThreadAccessMutex:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // Any nonzero byte means true; only 0 means false.
                        var ignore = stream.ReadSingleByte(commandId) != 0;
                        GetSpeedportProgrammer(instanceId).IgnoreThreadAccessMutex(ignore);
                    });
                    break;

                case ProxyCommandId.SpeedPortGetProgrammers:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        // Reply layout is the count's bytes, then each programmer's ToString text
                        // in stream string form, in enumeration order.
                        var progs = GetSpeedportProgrammer(instanceId).GetProgrammers;
                        var ret = BitConverter.GetBytes(progs.Count).ToList();
                        foreach (var item in progs)
                        {
                            ret.AddRange(item.ToString().ConvertStringToStreamBytes());
                        }

                        return ret.ToArray();
                    });
                    break;
                #endregion

                #region SpeedportI2CProtocolCommands
                // Every I2C case below selects its object through GetSpeedportI2CProtocol, not the
                // programmer map, even when it uses the same instance id.
                case ProxyCommandId.SpeedportI2cSetVoltage:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var mvolts = stream.ReadUint32(commandId);
                        var calMask = stream.ReadUint16(commandId);
                        GetSpeedportI2CProtocol(instanceId).SetVoltage(mvolts, calMask);
                    });
                    break;

                case ProxyCommandId.SpeedportI2cSetVoltageCalOffset:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var mvolts = stream.ReadUint32(commandId);
                        var calMask = stream.ReadUint16(commandId);
                        // The raw byte is reinterpreted as signed, so 0xFD arrives as -3 and 0x7F
                        // as 127.
                        var calOffset = (sbyte)stream.ReadSingleByte(commandId);
                        GetSpeedportI2CProtocol(instanceId).SetVoltageCalOffset(mvolts, calMask, calOffset);
                    });
                    break;

                case ProxyCommandId.SpeedportI2cGetVoltageCalOffset:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var mvolts = stream.ReadUint32(commandId);
                        var result = GetSpeedportI2CProtocol(instanceId).GetVoltageCalOffset(mvolts);
                        // The result is narrowed to one byte for the reply.
                        return new[] { (byte)result };
                    });
                    break;

                case ProxyCommandId.SpeedportI2cSetCurrent:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var mamps = stream.ReadUint32(commandId);
                        var calMask = stream.ReadUint16(commandId);
                        GetSpeedportI2CProtocol(instanceId).SetCurrent(mamps, calMask);
                    });
                    break;

                case ProxyCommandId.SpeedportI2cSetPullups:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var kohms = stream.ReadUint32(commandId);
                        var calMask = stream.ReadUint16(commandId);
                        GetSpeedportI2CProtocol(instanceId).SetPullups(kohms, calMask);
                    });
                    break;

                case ProxyCommandId.SpeedportI2cI2CSetup:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var busSpeed = stream.ReadUint32(commandId);
                        var sclChannel = stream.ReadSingleByte(commandId);
                        var sdaChannel = stream.ReadSingleByte(commandId);
                        var enableVoltageTranslators = stream.ReadSingleByte(commandId);
                        GetSpeedportI2CProtocol(instanceId).I2CSetup(busSpeed, sclChannel, sdaChannel, enableVoltageTranslators);
                    });
                    break;

                case ProxyCommandId.SpeedportI2cI2CWrite:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        // Parameters come from one reused holder that reads a fixed 15-byte header
                        // plus the data, so its properties hold only the values of the latest I2C
                        // write.
                        _i2CWriteParams.ReadFromStream(commandId, stream);
                        var result = GetSpeedportI2CProtocol(_i2CWriteParams.InstanceId).I2CWrite(_i2CWriteParams.LoginHandle, _i2CWriteParams.Channel, _i2CWriteParams.SlaveAddress, _i2CWriteParams.AckFlag, _i2CWriteParams.Data);
                        // The boolean result is sent as one byte, 1 for true and 0 for false.
                        return new[] { (byte)(result ? 1 : 0) };
                    });
                    break;

                case ProxyCommandId.SpeedportI2cI2CRead:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        // Uses the reused read-parameter holder, whose fixed 15-byte header
                        // carries every argument for I2CRead.
                        _i2CReadParams.ReadFromStream(commandId, stream);
                        var data = GetSpeedportI2CProtocol(_i2CReadParams.InstanceId).I2CRead(
                            _i2CReadParams.LoginHandle,
                            _i2CReadParams.Channel,
                            _i2CReadParams.SlaveAddress,
                            _i2CReadParams.ackFlag,
                            _i2CReadParams.RespTimeout,
                            _i2CReadParams.NumberOfBytesToRead);
                        // Reply is the returned array's length as a 4-byte int followed by the
                        // data, the same prefix scheme used for EEPROM reads.
                        return BitConverter.GetBytes(data.Length).Concat(data);
                    });
                    break;

                case ProxyCommandId.SpeedportI2cReadI2CLineStates:
                    HandleCommandAndSendResponse(stream, () =>
                    {
                        var instanceId = stream.ReadUint32(commandId);
                        var loginHandle = stream.ReadUint32(commandId);
                        var sclChannel = stream.ReadSingleByte(commandId);
                        var sdaChannel = stream.ReadSingleByte(commandId);
                        // Line states come back length-prefixed like the other byte-array replies.
                        var data = GetSpeedportI2CProtocol(instanceId).ReadI2CLineStates(loginHandle, sclChannel, sdaChannel);
                        var dataLen = BitConverter.GetBytes(data.Length);
                        var retVal = new List<byte>(dataLen.Length + data.Length);
                        retVal.AddRange(dataLen);
                        retVal.AddRange(data);
                        return retVal.ToArray();
                    });
                    break;
                #endregion

                default:
                    // An id not listed in either region throws with the id in the message instead
                    // of producing a reply.
                    throw new ArgumentException($"Unexpected command {commandId}", nameof(commandId));
            }

            // After a command completes, handling continues only if cancellation has not been
            // requested meanwhile.
            return !_cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Reads exactly length bytes, copying at most 4096 at a time through a reusable chunk into
        /// a MemoryStream, so only the result array grows with length. For 10000 the reads are
        /// 4096, 4096 and 1808. A length of 0 allocates an empty chunk, skips the loop and returns
        /// an empty array; a negative length throws.
        /// </summary>
        private static byte[] ReadDataOfLength(Stream stream, ProxyCommandId commandId, int length)
        {
            const int chunkSize = 4096;
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, $"Invalid data length for command {commandId}");
            }

            // The chunk is no larger than needed, so a 10-byte read allocates 10 bytes rather than
            // 4096.
            var chunk = new byte[Math.Min(length, chunkSize)];
            using (var data = new MemoryStream(chunk.Length))
            {
                var remaining = length;
                while (remaining > 0)
                {
                    var count = Math.Min(remaining, chunk.Length);
                    // ReadAndVerifyBytes fills count bytes of the chunk before they are appended
                    // to the result.
                    stream.ReadAndVerifyBytes(commandId, chunk, 0, count);
                    data.Write(chunk, 0, count);
                    remaining -= count;
                }

                return data.ToArray();
            }
        }

        /// <summary>
        /// A single instance shared by every I2C read command, so each call overwrites the previous
        /// command's values.
        /// </summary>
        private readonly I2CReadCommandParams _i2CReadParams = new I2CReadCommandParams();
        private class I2CReadCommandParams
        {
            /// <summary>
            /// 15 bytes cover the fields in order: instance id (4), login handle (4), channel (1),
            /// slave address (1), ack flag (1), response timeout (2) and bytes to read (2).
            /// </summary>
            private const int BufferLen = 15;
            private readonly byte[] _buffer = new byte[BufferLen];

            public uint InstanceId { get; private set; }
            public uint LoginHandle { get; private set; }
            public byte Channel { get; private set; }
            public byte SlaveAddress { get; private set; }
            public bool ackFlag { get; private set; }
            public ushort RespTimeout { get; private set; }
            public ushort NumberOfBytesToRead { get; private set; }

            public void ReadFromStream(ProxyCommandId commandId, Stream stream)
            {
                // The whole header is read in one go and then decoded from fixed offsets;
                // BitConverter uses the host's byte order, as with the command id.
                stream.ReadAndVerifyBytes(commandId, _buffer, 0, BufferLen);
                InstanceId = BitConverter.ToUInt32(_buffer, 0);
                LoginHandle = BitConverter.ToUInt32(_buffer, 4);
                Channel = _buffer[8];
                SlaveAddress = _buffer[9];
                // Any nonzero byte at offset 10 sets the ack flag.
                ackFlag = _buffer[10] != 0;
                RespTimeout = BitConverter.ToUInt16(_buffer, 11);
                NumberOfBytesToRead = BitConverter.ToUInt16(_buffer, 13);
            }
        }

        /// <summary>
        /// A single instance shared by every I2C write command; Data is replaced with a new array
        /// on each read.
        /// </summary>
        private readonly I2CWriteCommandParams _i2CWriteParams = new I2CWriteCommandParams();
        private class I2CWriteCommandParams
        {
            /// <summary>
            /// 15 bytes cover instance id (4), login handle (4), channel (1), slave address (1),
            /// ack flag (1) and a signed 32-bit data length (4); the data itself follows the
            /// header.
            /// </summary>
            private const int BufferLen = 15;
            private readonly byte[] _buffer = new byte[BufferLen];

            public uint InstanceId { get; private set; }
            public uint LoginHandle { get; private set; }
            public byte Channel { get; private set; }
            public byte SlaveAddress { get; private set; }
            public bool AckFlag { get; private set; }
            public byte[] Data { get; private set; }

            public void ReadFromStream(ProxyCommandId commandId, Stream stream)
            {
                stream.ReadAndVerifyBytes(commandId, _buffer, 0, BufferLen);
                InstanceId = BitConverter.ToUInt32(_buffer, 0);
                LoginHandle = BitConverter.ToUInt32(_buffer, 4);
                Channel = _buffer[8];
                SlaveAddress = _buffer[9];
                AckFlag = _buffer[10] != 0;
                // Read as a signed int, so a length with the top bit set is negative and
                // ReadDataOfLength rejects it before reading any data.
                var dataLen = BitConverter.ToInt32(_buffer, 11);
                Data = ReadDataOfLength(stream, commandId, dataLen);
            }
        }
    }
}
