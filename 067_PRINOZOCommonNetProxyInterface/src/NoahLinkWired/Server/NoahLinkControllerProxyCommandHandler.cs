/*
 * Server side of the NoahLink wired proxy. It decodes commands from a stream, maps each client
 * instance id to a controller made by a factory, calls that controller, and returns the results
 * through HandleCommandAndSendResponse. HandleCommand reads a two-byte command id, then the
 * instance id and the arguments in the order the client proxy writes them. It returns false on end
 * of stream or cancellation. Controller events are not answered on the command stream; they are
 * encoded with the sender's instance id and written to a separate event stream from thread-pool
 * tasks. The controller dictionary is shared by the command path and those event handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Events;
using PRINOZO.Common.NetProxyInterface.Server;
using PRINOZO.FCP.Programmers.NoahLinkWired;

namespace PRINOZO.Common.NetProxyInterface.NoahLinkWired.Server
{
	internal class NoahLinkControllerProxyCommandHandler : DotNetProxyCommandHandlerBase
	{
		/// <summary>
		/// Keyed by the client's InstanceId. It is filled lazily by GetNoahlinkI2CController and
		/// emptied by RemoveInstance.
		/// </summary>
		private readonly Dictionary<UInt32, INoahLinkI2C2Controller> _noahLinkI2C2Controllers = new Dictionary<UInt32, INoahLinkI2C2Controller>();
		private readonly Stream _eventStream;
		private readonly CancellationToken _cancellationToken;
		/// <summary>
		/// Called once per new instance id, never again for an id already in the dictionary.
		/// </summary>
		private readonly Func<INoahLinkI2C2Controller> _createNoahLinkI2C2ControllerInstance;
		/// <summary>
		/// May be null, which is why it is only used through ?.Invoke.
		/// </summary>
		private readonly Action<string> _logMessage;

		public string StreamName { get; }

		public NoahLinkControllerProxyCommandHandler(string streamName, Stream commandStream, Stream eventStream, Func<INoahLinkI2C2Controller> createNoahLinkI2C2ControllerInstance, Action<string> logMessage, CancellationToken cancellationToken) : base(commandStream)
		{
			_eventStream = eventStream;
			_cancellationToken = cancellationToken;
			_createNoahLinkI2C2ControllerInstance = createNoahLinkI2C2ControllerInstance;
			_logMessage = logMessage;

			this.StreamName = streamName;

			// Started only after every field is set, since the thread runs on this instance.
			// IsBackground means it does not keep the process alive on exit.
			new Thread(CommandHandlerThreadProc) { Name = "NoahLinkWiredCommandHandlerThread", IsBackground = true }.Start();
		}

		/// <summary>
		/// Get-or-create: an unknown id silently gets a new controller, so every command can create
		/// one.
		/// </summary>
		private INoahLinkI2C2Controller GetNoahlinkI2CController(UInt32 id)
		{
			INoahLinkI2C2Controller i2cDevice;
			if (!_noahLinkI2C2Controllers.TryGetValue(id, out i2cDevice))
			{
				i2cDevice = _createNoahLinkI2C2ControllerInstance();

				// Only a controller created while the dictionary is empty gets event handlers. For
				// example, with ids 5 then 7, 5 is subscribed and 7 is not. If 5 is then removed
				// and 9 is created next, 9 is subscribed.
				if (_noahLinkI2C2Controllers.Count == 0)
				{
					i2cDevice.BatteryLowEvent += NoahLinkControllerOnBatteryLowEvent;
					i2cDevice.ChannelErrorEvent += NoahLinkControllerOnChannelErrorEvent;
					i2cDevice.PowerOffEvent += NoahLinkControllerOnPowerOffEvent;
					i2cDevice.SystemErrorEvent += NoahLinkControllerOnSystemErrorEvent;
				}

				_noahLinkI2C2Controllers[id] = i2cDevice;
			}

			return i2cDevice;
		}

		/// <summary>
		/// An unknown id does nothing. Removing handlers that were never added is a no-op in C#, so
		/// unsubscribed controllers are handled too.
		/// </summary>
		public void RemoveInstance(UInt32 instanceId)
		{
			if (_noahLinkI2C2Controllers.TryGetValue(instanceId, out var i2cDevice))
			{
				i2cDevice.BatteryLowEvent -= NoahLinkControllerOnBatteryLowEvent;
				i2cDevice.ChannelErrorEvent -= NoahLinkControllerOnChannelErrorEvent;
				i2cDevice.PowerOffEvent -= NoahLinkControllerOnPowerOffEvent;
				i2cDevice.SystemErrorEvent -= NoahLinkControllerOnSystemErrorEvent;

				_noahLinkI2C2Controllers.Remove(instanceId);
			}
		}

		private void NoahLinkControllerOnSystemErrorEvent(object sender, NoahLinkSystemErrorEventArgs e)
		{
			// Reverse lookup by scanning the values. If the sender is not in the dictionary,
			// FirstOrDefault yields a default pair and the id becomes 0.
			var instanceId = _noahLinkI2C2Controllers.FirstOrDefault(k => k.Value == sender).Key;

			// The handler returns at once and the send runs on the thread pool. If the token is
			// cancelled before the task starts, the task never runs.
			Task.Run(() =>
			{
				var evt = new ProxyEvent(ProxyEventId.NoahLinkWiredSystemError);

				evt.AddRange(BitConverter.GetBytes(instanceId));
				// Payload is the 4-byte instance id followed by the encoded message string. The
				// ChannelError and BatteryLow events use this same layout.
				evt.AddRange(StreamExtensions.ConvertStringToStreamBytes(e.Message));

				evt.Send(_eventStream);
			}, _cancellationToken);
		}

		private void NoahLinkControllerOnPowerOffEvent(object sender, NoahLinkPowerOffEventArgs e)
		{
			var instanceId = _noahLinkI2C2Controllers.FirstOrDefault(k => k.Value == sender).Key;

			Task.Run(() =>
			{
				var evt = new ProxyEvent(ProxyEventId.NoahLinkWiredPowerOff);

				evt.AddRange(BitConverter.GetBytes(instanceId));
				// The reason is cast to one byte, so only its low 8 bits are sent.
				evt.Add((byte)e.Reason);

				evt.Send(_eventStream);
			}, _cancellationToken);
		}

		private void NoahLinkControllerOnChannelErrorEvent(object sender, NoahLinkChannelErrorEventArgs e)
		{
			var instanceId = _noahLinkI2C2Controllers.FirstOrDefault(k => k.Value == sender).Key;

			Task.Run(() =>
			{
				var evt = new ProxyEvent(ProxyEventId.NoahLinkWiredChannelError);

				evt.AddRange(BitConverter.GetBytes(instanceId));
				evt.AddRange(StreamExtensions.ConvertStringToStreamBytes(e.Message));

				evt.Send(_eventStream);
			}, _cancellationToken);
		}

		private void NoahLinkControllerOnBatteryLowEvent(object sender, BatteryLowEventArgs e)
		{
			var instanceId = _noahLinkI2C2Controllers.FirstOrDefault(k => k.Value == sender).Key;

			Task.Run(() =>
			{
				var evt = new ProxyEvent(ProxyEventId.NoahLinkWiredBatteryLow);

				evt.AddRange(BitConverter.GetBytes(instanceId));
				evt.AddRange(StreamExtensions.ConvertStringToStreamBytes(e.Message));

				evt.Send(_eventStream);
			}, _cancellationToken);
		}

		/// <summary>
		/// Handles one command per call. A false return means stop: end of stream, or cancellation
		/// requested.
		/// </summary>
		protected override bool HandleCommand(Stream stream)
		{
			// ReadByte returns -1 at end of stream, which is caught by the value1 < 0 check.
			int value1 = stream.ReadByte();
			// Checked after the blocking read returns, so a byte that arrives after cancellation
			// is dropped.
			if (_cancellationToken.IsCancellationRequested)
				return false;

			if (value1 < 0)
				return false;

			int value2 = stream.ReadByte();
			if (value2 < 0)
				return false;

			if (_cancellationToken.IsCancellationRequested)
				return false;

			// BitConverter joins the two bytes in host byte order. For example, bytes 0x02, 0x01
			// give 0x0102 on a little-endian host.
			var commandId = (ProxyCommandId)BitConverter.ToUInt16(new[] { (byte)value1, (byte)value2 }, 0);
			_logMessage?.Invoke($"{commandId}");

			switch (commandId)
			{
				// Uses the Action overload of HandleCommandAndSendResponse. It only makes sure a
				// controller exists for the id and produces no result bytes here.
				case ProxyCommandId.NoahLinkWiredInitializeInstance:
					HandleCommandAndSendResponse(stream, () =>
					{
						// Every case reads the instance id first, then its own arguments in the
						// order the client proxy appends them.
						var instanceId = stream.ReadUint32(commandId);
						GetNoahlinkI2CController(instanceId);
					});
					break;

				case ProxyCommandId.NoahLinkWiredGetKernelVersion:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						return GetNoahlinkI2CController(instanceId).KernelVersion.ConvertStringToStreamBytes();
					});
					break;

				case ProxyCommandId.NoahLinkWiredLogIn:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var side = (NoahlinkWiredI2cSide)stream.ReadSingleByte(commandId);
						var noahLinkEvents = stream.ReadSingleByte(commandId) != 0;
						var codeReuse = stream.ReadSingleByte(commandId) != 0;
						var startAddress = stream.ReadInt32(commandId);
						var entryPointOffset = stream.ReadInt32(commandId);
						var logInHandle = stream.ReadSingleByte(commandId);
						var result = GetNoahlinkI2CController(instanceId).LogIn(side, noahLinkEvents, codeReuse, ref startAddress, ref entryPointOffset, ref logInHandle);

						// Laid out in the order the client reads it back: two 4-byte ints, the
						// handle byte, then a one-byte bool.
						var pktbuf = new List<byte>();
						pktbuf.AddRange(BitConverter.GetBytes(startAddress));
						pktbuf.AddRange(BitConverter.GetBytes(entryPointOffset));
						pktbuf.Add(logInHandle);
						pktbuf.AddRange(BitConverter.GetBytes(result));
						return pktbuf.ToArray();
					});
					break;

				case ProxyCommandId.NoahLinkWiredLogOut:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						return BitConverter.GetBytes(GetNoahlinkI2CController(instanceId).LogOut());
					});
					break;

				case ProxyCommandId.NoahLinkWiredInitializeI2C:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var i2CAddress = stream.ReadInt32(commandId);
						var i2CSpeed = (NoahLinkControllerI2CInterfaceSpeed)stream.ReadSingleByte(commandId);
						var i2CMaxSize = stream.ReadUint32(commandId);
						return BitConverter.GetBytes(GetNoahlinkI2CController(instanceId).InitializeI2C(i2CAddress, i2CSpeed, i2CMaxSize));
					});
					break;

				case ProxyCommandId.NoahLinkWiredIsDeviceAttached:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						return BitConverter.GetBytes(GetNoahlinkI2CController(instanceId).IsDeviceAttached());
					});
					break;

				case ProxyCommandId.NoahLinkWiredPingNoahLink:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						return BitConverter.GetBytes(GetNoahlinkI2CController(instanceId).PingNoahLink());
					});
					break;

				case ProxyCommandId.NoahLinkWiredRead:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var destOffset = stream.ReadInt32(commandId);
						var length = stream.ReadInt32(commandId);
						// A negative length is rejected before any buffer is allocated.
						if (length < 0)
							throw new ArgumentOutOfRangeException(nameof(length), length, $"Invalid length for command {commandId}");
						// The buffer holds exactly length bytes, so the reply is length data bytes
						// plus one result byte. For example, a length of 16 gives a 17-byte reply.
						var resultData = new Byte[length];
						var result = GetNoahlinkI2CController(instanceId).Read(destOffset, length, resultData);

						// need to send the result data, plus result
						var resultBytes = BitConverter.GetBytes(result);

						var resultList = new List<byte>(resultData.Length + resultBytes.Length);
						resultList.AddRange(resultData);
						resultList.AddRange(resultBytes);
						return resultList.ToArray();
					});
					break;

				case ProxyCommandId.NoahLinkWiredWrite:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var sourceOffset = stream.ReadInt32(commandId);
						var length = stream.ReadInt32(commandId);
						if (length < 0)
							throw new ArgumentOutOfRangeException(nameof(length), length, $"Invalid length for command {commandId}");
						// Reads exactly length payload bytes, which keeps the stream aligned for
						// the next command.
						var data = stream.ReadAndVerifyBytes(commandId, length);
						return BitConverter.GetBytes(GetNoahlinkI2CController(instanceId).Write(sourceOffset, length, data));
					});
					break;

				case ProxyCommandId.NoahLinkWiredEnableBatteryVoltage:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var enable = stream.ReadBool(commandId);
						GetNoahlinkI2CController(instanceId).EnableBatteryVoltage(enable);
					});
					break;

				case ProxyCommandId.NoahLinkWiredSetI2CAddress:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var deviceAddress = stream.ReadInt32(commandId);
						GetNoahlinkI2CController(instanceId).SetI2CAddress(deviceAddress);
					});
					break;

				case ProxyCommandId.NoahLinkWiredSetOutputVoltage:
					HandleCommandAndSendResponse(stream, () =>
					{
						var instanceId = stream.ReadUint32(commandId);
						var milliVolts = stream.ReadInt32(commandId);
						GetNoahlinkI2CController(instanceId).SetOutputVoltage(milliVolts);
					});
					break;

				default:
					// An unknown id cannot be skipped, because its argument length is unknown, so
					// handling stops with an exception here.
					throw new ArgumentException($"Unexpected command {commandId}", nameof(commandId));
			}

			// Keeps the loop going unless cancellation was requested while the command ran.
			return !_cancellationToken.IsCancellationRequested;
		}
	}
}
