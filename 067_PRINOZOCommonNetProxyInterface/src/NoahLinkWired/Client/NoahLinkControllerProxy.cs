using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.FCP.Programmers.NoahLinkWired;

namespace PRINOZO.Common.NetProxyInterface.NoahLinkWired.Client
{
	public class NoahLinkControllerProxy : INoahLinkI2C2Controller, INoahLinkEvents
	{
		/// <summary>
		/// Carries both the outgoing commands and their replies, so each reply is read straight
		/// after its send on this same stream.
		/// </summary>
		private readonly Stream _stream;

		public event BatteryLowEventHandler BatteryLowEvent;
		public void FireBatteryLowEvent(string message)
		{
			BatteryLowEvent?.Invoke(this, new BatteryLowEventArgs(message));
		}

		public event NoahLinkChannelErrorEventHandler ChannelErrorEvent;
		public void FireChannelErrorEvent(string message)
		{
			ChannelErrorEvent?.Invoke(this, new NoahLinkChannelErrorEventArgs(message));
		}

		public event PowerOffEventHandler PowerOffEvent;
		public void FirePowerOffEvent(PowerOffReason reason)
		{
			PowerOffEvent?.Invoke(this, new NoahLinkPowerOffEventArgs(reason));
		}

		public event SystemErrorEventHandler SystemErrorEvent;
		public void FireSystemErrorEvent(string message)
		{
			SystemErrorEvent?.Invoke(this, new NoahLinkSystemErrorEventArgs(message));
		}

		/// <summary>
		/// Sent with every command so that the server can pick the controller object for this
		/// proxy. The server creates that object the first time it sees an id.
		/// </summary>
		public UInt32 InstanceId { get; }

		public NoahLinkControllerProxy(Stream stream, UInt32 instanceId)
		{
			_stream = stream;
			InstanceId = instanceId;
		}

		public string KernelVersion
		{
			get
			{
				var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredGetKernelVersion, InstanceId);

				command.Send(_stream);
				return _stream.ReadString(command.CommandId);
			}
		}

		/// <summary>
		/// Arguments go out as the side byte, two flag bytes (0 or 1), two 4-byte ints in
		/// BitConverter's host byte order, and then the handle byte.
		/// </summary>
		public bool LogIn(NoahlinkWiredI2cSide side, bool noahLinkEvents, bool codeReuse, ref int startAddress, ref int entryPointOffset, ref byte logInHandle)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredLogIn, InstanceId);

			command.Add((byte)side);
			command.Add((byte)(noahLinkEvents ? 1 : 0));
			command.Add((byte)(codeReuse ? 1 : 0));
			command.AddRange(BitConverter.GetBytes(startAddress));
			command.AddRange(BitConverter.GetBytes(entryPointOffset));
			command.Add(logInHandle);
			command.Send(_stream);

			// Reads in the order the server writes its reply: startAddress, entryPointOffset,
			// handle, then the result. The ref values are therefore overwritten even when the
			// result is false.
			startAddress = _stream.ReadInt32(command.CommandId);
			entryPointOffset = _stream.ReadInt32(command.CommandId);
			logInHandle = _stream.ReadSingleByte(command.CommandId);

			return _stream.ReadBool(command.CommandId);
		}

		public bool LogOut()
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredLogOut, InstanceId);

			command.Send(_stream);
			return _stream.ReadBool(command.CommandId);
		}

		public bool InitializeI2C(int i2CAddress, NoahLinkControllerI2CInterfaceSpeed i2CSpeed, uint i2CMaxSize)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredInitializeI2C, InstanceId);

			command.AddRange(BitConverter.GetBytes(i2CAddress));
			command.Add((byte)i2CSpeed);
			command.AddRange(BitConverter.GetBytes(i2CMaxSize));
			command.Send(_stream);
			return _stream.ReadBool(command.CommandId);
		}

		public bool IsDeviceAttached()
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredIsDeviceAttached, InstanceId);

			command.Send(_stream);
			return _stream.ReadBool(command.CommandId);
		}

		public bool PingNoahLink()
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredPingNoahLink, InstanceId);

			command.Send(_stream);
			return _stream.ReadBool(command.CommandId);
		}

		/// <summary>
		/// Only destOffset and length are sent. The reply is exactly length data bytes followed by
		/// the result, and those bytes are copied into data starting at index 0.
		/// </summary>
		public bool Read(int destOffset, int length, byte[] data)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredRead, InstanceId);

			command.AddRange(BitConverter.GetBytes(destOffset));
			command.AddRange(BitConverter.GetBytes(length));
			command.Send(_stream);

			Array.Copy(_stream.ReadAndVerifyBytes(command.CommandId, length), data, length);
			return _stream.ReadBool(command.CommandId);
		}

		/// <summary>
		/// The offset and length are sent ahead of the payload bytes. The server reads length
		/// payload bytes after them.
		/// </summary>
		public bool Write(int sourceOffset, int length, byte[] data)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredWrite, InstanceId);

			command.AddRange(BitConverter.GetBytes(sourceOffset));
			command.AddRange(BitConverter.GetBytes(length));
			command.AddRange(data);
			command.Send(_stream);
			return _stream.ReadBool(command.CommandId);
		}

		/// <summary>
		/// No reply is read, so this returns as soon as the command has been sent. The same holds
		/// for SetI2CAddress and SetOutputVoltage.
		/// </summary>
		public void EnableBatteryVoltage(bool enable)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredEnableBatteryVoltage, InstanceId);

			command.Add((byte)(enable ? 1 : 0));
			command.Send(_stream);
		}

		public void SetI2CAddress(int deviceAddress)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredSetI2CAddress, InstanceId);

			command.AddRange(BitConverter.GetBytes(deviceAddress));
			command.Send(_stream);
		}

		public void SetOutputVoltage(int milliVolts)
		{
			var command = new ProxyCommand(ProxyCommandId.NoahLinkWiredSetOutputVoltage, InstanceId);

			command.AddRange(BitConverter.GetBytes(milliVolts));
			command.Send(_stream);
		}
	}
}
