/*
 * Implements the programmer interface by sending each call as a ProxyCommand over a stream. The
 * command carries its command id and this client's instance id, and numbers are encoded with
 * BitConverter in host byte order. String arguments are converted with ConvertStringToStreamBytes,
 * and string replies are read with ReadString. Methods with a result read the reply right after
 * sending, checked against the command id, while several setters send without reading anything.
 * Login returns the handle that most other methods send as their first four bytes. Because each
 * reply is read straight after its request, one call must finish before the next command is sent
 * on the stream.
 */
using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Enums;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Misc;
using System;
using System.Collections;
using System.IO;

namespace PRINOZO.Common.NetProxyInterface.Speedport.Client
{
    /// <summary>
    /// Proxy for the SpeedportProgrammer
    /// </summary>
    internal class SpeedportProgrammerProxy : ISpeedPortProgrammer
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
        /// Stores the stream and instance id used by every command. SpeedportProxy hands this same
        /// stream and id to the I2C proxy as well.
        /// </summary>
        public SpeedportProgrammerProxy(Stream stream, uint instanceId)
        {
            _stream = stream;
            _instanceId = instanceId;
        }

        #region ISpeedPortProgrammer Interface

        /// <summary>
        /// The payload is the device path bytes, then payloadSize as 2 bytes, then the payload
        /// itself. payloadSize is sent separately and is not checked against the array.
        /// </summary>
        public byte[] LoopBack(string devicePath, ushort payloadSize, byte[] payload)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortLoopBack, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());
            command.AddRange(BitConverter.GetBytes(payloadSize));
            command.AddRange(payload);

            command.Send(_stream);

            // The echo length is taken from the array, not from payloadSize. A 4-byte payload
            // therefore expects exactly 4 bytes back.
            return _stream.ReadAndVerifyBytes(command.CommandId, payload.Length);
        }

        /// <summary>
        /// The reply is a 4-byte handle that the other handle-based methods send back to identify
        /// the session.
        /// </summary>
        public uint Login(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortLogin, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadUint32(command.CommandId);
        }

        public bool Logout(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortLogout, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        public bool LoggedIn(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortLoggedIn, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        public bool AnyLoggedIn(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortAnyLoggedIn, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// The reply is a fixed block of 6 bytes with no length prefix.
        /// </summary>
        public Status GetStatus(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortGetStatus, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);
            
            // Read 6 bytes for Status (byte 0 + byte 1 + uint32)
            var readData = _stream.ReadAndVerifyBytes(command.CommandId, 6);

            // The uint starts at offset 2. On a little-endian host, the bytes 01 02 10 00 00 00
            // give Status(1, 2, 16).
            return new Status(readData[0], readData[1], BitConverter.ToUInt32(readData, 2));
        }

        /// <summary>
        /// ReadString reads the version string from the reply.
        /// </summary>
        public string GetEmbeddedSoftwareVersion(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortGetEmbeddedSoftwareVersion, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadString(command.CommandId);
        }

        public string GetHardwareVersion(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortGetHardwareVersion, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadString(command.CommandId);
        }

        public uint GetMaxMsgSize(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortGetMaxMsgSize, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadUint32(command.CommandId);
        }

        public bool Ping(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortPing, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        public bool Reset(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortReset, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// No arguments are sent, so the command carries only its id and the instance id.
        /// </summary>
        public bool DetectProgrammer()
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortDetectProgrammer, _instanceId);

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// For 16 bytes of data, the payload is 4 (handle) + 2 (block) + 4 (length) + 16 = 26
        /// bytes.
        /// </summary>
        public void WriteEeprom(uint loginHandle, ushort memoryBlock, byte[] data)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortWriteEeprom, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(memoryBlock));
            command.AddRange(BitConverter.GetBytes(data.Length));
            command.AddRange(data);

            // Because no reply is read, any failure on the remote side never reaches the caller
            // through this method.
            command.Send(_stream);

            // No response
        }

        /// <summary>
        /// The payload is the handle, then the block, then the requested count as 2 bytes.
        /// </summary>
        public byte[] ReadEeprom(uint loginHandle, ushort memoryBlock, ushort numberOfBytesToRead)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortReadEeprom, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(memoryBlock));
            command.AddRange(BitConverter.GetBytes(numberOfBytesToRead));

            command.Send(_stream);

            // The length of the returned data comes from the reply as a 4-byte value and is
            // followed by that many bytes. The caller should use the array's length rather than
            // numberOfBytesToRead.
            var readBytesLength = _stream.ReadUint32(command.CommandId);

            return _stream.ReadAndVerifyBytes(command.CommandId, (int)readBytesLength);
        }

        /// <summary>
        /// The payload is the handle, then the search path bytes, and that order is the wire
        /// layout.
        /// </summary>
        public bool UpdateFirmwareIfOutOfDate(uint loginHandle, string searchPath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortUpdateFirmwareIfOutOfDate, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(searchPath.ConvertStringToStreamBytes());
            
            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// The block count goes out as 2 bytes after the handle, and a single boolean comes back.
        /// </summary>
        public bool CommitFirmware(uint loginHandle, ushort numberOfMemoryBlocks)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortCommitFirmware, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(numberOfMemoryBlocks));

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// The payload is the handle, the 2-byte password, a 4-byte length and then the serial
        /// bytes. A null array throws before the command is sent.
        /// </summary>
        public void SetSerialNumber(uint loginHandle, ushort password, byte[] serialNumber)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortSetSerialNumber, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(password));
            command.AddRange(BitConverter.GetBytes(serialNumber.Length));
            command.AddRange(serialNumber);

            command.Send(_stream);

            // No response
        }

        /// <summary>
        /// The layout is the same as SetSerialNumber. Only the command id differs.
        /// </summary>
        public void SetSerialNumberForUnitTest(uint loginHandle, ushort password, byte[] serialNumber)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortSetSerialNumberForUnitTest, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.AddRange(BitConverter.GetBytes(password));
            command.AddRange(BitConverter.GetBytes(serialNumber.Length));
            command.AddRange(serialNumber);

            command.Send(_stream);

            // No response
        }

        public string GetSerialNumber(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortGetSerialNumber, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadString(command.CommandId);
        }

        /// <summary>
        /// Each enum goes out as one byte of its numeric value, side first.
        /// </summary>
        public void LedAction(uint loginHandle, LEDSide side, LEDAction action)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortLedAction, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.Add((byte)side);
            command.Add((byte)action);

            command.Send(_stream);

            // No response
        }

        /// <summary>
        /// The payload is the handle followed by the three addresses as one byte each, 7 bytes in
        /// all.
        /// </summary>
        public void SetEEPROMI2CAddresses(uint loginHandle, byte bootEepromAddress, byte secondaryEepromAddress, byte dacAddress)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortSetEEPROMI2CAddresses, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            command.Add(bootEepromAddress);
            command.Add(secondaryEepromAddress);
            command.Add(dacAddress);

            command.Send(_stream);

            // No response
        }

        /// <summary>
        /// The device path for a login handle comes back as a string reply.
        /// </summary>
        public string GetDevicePath(uint loginHandle)
        { 
            var command = new ProxyCommand(ProxyCommandId.SpeedPortGetDevicePath, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);

            return _stream.ReadString(command.CommandId);
        }

        public bool InitializeEEPROM(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortInitializeEEPROM, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));
            
            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        public bool EnableBootloaderUpgrade(uint loginHandle)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortEnableBootloaderUpgrade, _instanceId);

            command.AddRange(BitConverter.GetBytes(loginHandle));

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// The device path is sent and a boolean comes back.
        /// </summary>
        public bool Flush(string devicePath)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortFlush, _instanceId);

            command.AddRange(devicePath.ConvertStringToStreamBytes());

            command.Send(_stream);

            return _stream.ReadBool(command.CommandId);
        }

        /// <summary>
        /// The flag goes out as a single byte 1 or 0. No handle or device path is sent, and no
        /// reply is read.
        /// </summary>
        public void IgnoreThreadAccessMutex(bool bIngore)
        {
            var command = new ProxyCommand(ProxyCommandId.SpeedPortIgnoreThreadAccessMutex, _instanceId);

            command.Add((byte)(bIngore ? 1 : 0));

            command.Send(_stream);
        }

        /// <summary>
        /// Each read of this property makes a full round trip on the stream and builds a new list.
        /// </summary>
        public ArrayList GetProgrammers
        {
            get
            {
                var command = new ProxyCommand(ProxyCommandId.SpeedPortGetProgrammers, _instanceId);

                command.Send(_stream);

                // The reply starts with a 4-byte signed count followed by that many strings. A
                // count of zero or less yields an empty list, and a count of 2 reads two strings.
                var count = _stream.ReadInt32(command.CommandId);
                var list = new ArrayList();

                for (var i = 0; i < count; i++)
                {
                    list.Add(_stream.ReadString(command.CommandId));
                }

                return list;
            }
        }
        #endregion
    }
}
