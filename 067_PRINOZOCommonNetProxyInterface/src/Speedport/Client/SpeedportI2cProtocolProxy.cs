/*
 * Implements the I2C protocol interface by sending each call over a stream. Each method packs its
 * arguments into a ProxyCommand tagged with a command id and this client's instance id, then
 * writes it to the stream. Methods that return a value then read the reply from the same stream,
 * checked against that command id. Numbers are encoded with BitConverter in the host's byte order
 * (a uint is 4 bytes, a ushort 2), single bytes and flags take one byte each, and variable data is
 * preceded by a 4-byte length. Each call reads its reply before returning, which keeps request and
 * reply paired on a stream that the programmer proxy also writes to.
 */
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using System;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Speedport.Client
{
    /// <summary>
    /// SpeedPort client for the I2C protocol.
    /// </summary>
    internal class SpeedportI2cProtocolProxy : II2CProtocol
    {
        /// <summary>
        /// The active Stream
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// The instance identifier for this client
        /// </summary>
        private readonly uint _instanceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedportI2cProtocolProxy" /> class.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="instanceId">The instance identifier.</param>
        public SpeedportI2cProtocolProxy(Stream stream, uint instanceId)
        {
            _stream = stream;
            _instanceId = instanceId;
        }

        #region I2C Protocol Interface

        /// <summary>
        /// The payload is the 4-byte handle followed by the 2-byte voltage. No reply is read, so
        /// the method returns as soon as the command is written.
        /// </summary>
        public void SetVoltage(uint loginHandle, ushort voltage)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cSetVoltage, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(voltage));

            command.Send(_stream);
        }

        /// <summary>
        /// The payload is the 4-byte handle, then the 2-byte password, then the offset.
        /// </summary>
        public void SetVoltageCalOffset(uint loginHandle, ushort password, sbyte voltageCalOffset)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cSetVoltageCalOffset, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(password));
            // The offset is widened to two bytes with sign extension, so -3 goes out as FD FF on a
            // little-endian host.
            command.AddRange(BitConverter.GetBytes((short)voltageCalOffset)); // B/C sbyte doesn't translate

            command.Send(_stream);
        }

        public sbyte GetVoltageCalOffset(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cGetVoltageCalOffset, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);

            // The reply is a single byte reinterpreted as signed, so 0xFE comes back as -2. The
            // reply is one byte even though the set call sends two.
            return (sbyte)_stream.ReadAndVerifyBytes(command.CommandId, 1)[0];
        }

        public void SetCurrent(uint loginHandle, ushort current)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cSetCurrent, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(current));

            command.Send(_stream);
        }

        public void SetPullups(uint loginHandle, ushort resistance)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cSetPullups, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(resistance));

            command.Send(_stream);
        }

        /// <summary>
        /// The payload is the 4-byte handle followed by three single bytes, 7 bytes in all.
        /// </summary>
        public void I2CSetup(uint loginHandle, byte clockRate, byte writeTimeout, byte readTimeout)
        { 
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cI2CSetup, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.Add(clockRate);
            command.Add(writeTimeout);
            command.Add(readTimeout);

            command.Send(_stream);
        }

        /// <summary>
        /// With 3 data bytes, the payload is 4 (handle) + 1 (channel) + 1 (address) + 1 (ack) + 4
        /// (length) + 3 (data) = 14 bytes.
        /// </summary>
        public bool I2CWrite(uint loginHandle, byte channel, byte slaveAddress, bool ackFlag, byte[] data)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cI2CWrite, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.Add(channel);
            command.Add(slaveAddress);
            command.Add((byte)(ackFlag ? 1 : 0));
            // The length prefix is a 4-byte int taken from the array. A null array throws here,
            // before anything is written to the stream.
            command.AddRange(BitConverter.GetBytes(data.Length));
            command.AddRange(data);

            command.Send(_stream);

            // The reply is one boolean that says whether the write succeeded on the remote side.
            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// The payload is 4 + 1 + 1 + 1 + 2 (timeout) + 2 (count) = 11 bytes.
        /// </summary>
        public byte[] I2CRead(uint loginHandle, byte channel, byte slaveAddress, bool ackFlag, ushort respTimeout, ushort numberOfBytesToRead)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cI2CRead, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.Add(channel);
            command.Add(slaveAddress);
            command.Add((byte)(ackFlag ? 1 : 0));
            command.AddRange(BitConverter.GetBytes(respTimeout));
            command.AddRange(BitConverter.GetBytes(numberOfBytesToRead));

            command.Send(_stream);

            // The number of bytes to read comes from the reply, not from numberOfBytesToRead, so
            // the array returned can differ in length from the one requested.
            var readLength = _stream.ReadUint32(command.CommandId);

            return _stream.ReadAndVerifyBytes(command.CommandId, (int)readLength);
        }

        public byte[] ReadI2CLineStates(uint loginHandle, byte channelRight, byte channelLeft)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedportI2cReadI2CLineStates, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            // The right channel is written before the left, and that field order is the wire
            // layout.
            command.Add(channelRight);
            command.Add(channelLeft);

            command.Send(_stream);

            // This uses the same two-part reply as I2CRead: a 4-byte length, then that many bytes.
            var readLength = _stream.ReadUint32(command.CommandId);

            return _stream.ReadAndVerifyBytes(command.CommandId, (int)readLength);
        }

        #endregion
    }
}
