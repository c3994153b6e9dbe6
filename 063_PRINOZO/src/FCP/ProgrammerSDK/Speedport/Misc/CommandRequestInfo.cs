/*
 * Builds request frames for the USB programmer and runs one send-and-receive exchange per call.
 * Each PerformCommand overload passes its arguments to the BuildCommand overload with the same
 * field set, hands the resulting buffer to ExecuteCommand and returns the parsed
 * CommandResponseInfo, logging ENTER and EXIT around the work. ExecuteCommand sends the frame,
 * reads the reply, and throws ProgrammerCommunicationException when the reply's command ID differs
 * from the request, its Result is non-zero, or its StatusByte is false. Every frame starts with
 * the command ID low byte first, followed by fields such as login handle, destination and payload
 * size written high byte first, and then any payload. The type keeps no state: all its methods are
 * static and its constructor is private.
 */
using System;
using System.Linq;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using System.Globalization;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    class CommandRequestInfo
    {
        /// <summary>
        /// Name passed to the logger as the source of the entries this class writes.
        /// </summary>
        private const string myClassName = "CommandRequestInfo";

		private static string ClassName
		{
			get
			{
				return myClassName;
			}
		}

        /// <summary>
        /// Byte offsets into a request frame. Several members share a value because each frame
        /// layout puts a different field at that position: offset 4 is the destination high byte in
        /// destination frames, the slave address in slave-address frames and the payload start in
        /// handle-plus-payload frames. BuildCommand stores the command ID low byte at
        /// CommandIDUpperByte (0) and the high byte at CommandIDLowerByte (1), whereas the login
        /// handle, destination and payload size go high byte first.
        /// </summary>
        internal enum CommandRequestIndex
        {
            CommandIDUpperByte = 0,
            CommandIDLowerByte = 1,
            LoginHandleUpperByte = 2,
            LoginHandleLowerByte = 3,
            Payload_AfterLoginHandle = 4,
            Payload_AfterLoginHandleDestination = 6,
            Channel = 7,
            Payload_AfterChannel = 8,
            DestinationUpperByte = 4,     // Also Payload start with destination
            DestinationLowerByte = 5,     // Also Payload part 2 with destination
            SlaveAddress = 4,
            Payload_HandleDestPayloadSize = 8,
            PayloadSizeUpperByte_HandleDest = 6,  // Also Payload part 3 with destination & payloadsize
            PayloadSizeLowerByte_HandleDest = 7,  // Also Payload part 4 with destination & payloadsize
            PayloadSizeUpperByte_HandleSlaveAdd = 5,  // Also Payload part 3 with Slave Address & payloadsize
            PayloadSizeLowerByte_HandleSlaveAdd = 6  // Also Payload part 4 with Slave Address & payloadsize
        }

        //This definition is based on the overall maximum size across all of the
        //possible types of messages built by this class.
        //minimum hdr size + login handle + destination server + payload size
        //+ slave address + payload size + channel
        internal enum CommandRequestSize { MinimumHdrSize = 2, SizeOfLoginHandle = 2, SizeOfPayloadSize = 2, SizeOfDestinationAddress = 2, SizeOfSlaveAddress = 1, SizeOfChannel = 1 }

        /// <summary>
        /// No instances are created from outside the class; callers use its static members.
        /// </summary>
        private CommandRequestInfo()
        {
        }

        //Added to allow version 2 programming interface to work the same if invoked
        //to perform commands via the requestinfo class
        private const int FUDGE_MAX_MESSAGE_SIZE = 255;

        /// <summary>
        /// Perform get status and logout requests, which only contain the command ID.
        /// </summary>
        /// <param name="programmer">programmer object to be used</param>
        /// <returns>status from the logout or get status command requests</returns>
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command)
        {
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command)", "ENTER");

            // The frame is only the two command ID bytes, with no login handle or payload.
            commandBuffer = CommandRequestInfo.BuildCommand(command);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);

            Logger.Instance.Log(ClassName, "PerformCommand(Command)", "EXIT");

            return response;
        }

        /// <summary>
        /// Sends a four-byte frame: the command ID plus the low 16 bits of loginHandle, high byte
        /// first.
        /// </summary>
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer
            , ushort command, uint loginHandle)
        {

            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);


            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle)", "EXIT");

            return response;
        }

        /// <summary>
        /// Sends command ID, login handle and destination, then the payload from offset 6 with no
        /// payload size field; the frame length is 6 plus payload.Length.
        /// </summary>
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, ushort destination, byte[] payload)
        {
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, Payload)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, destination, payload);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);


            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, Payload)", "EXIT");

            return response;
            
        }

        /// <summary>
        /// Sends command ID and login handle with the payload starting at offset 4, so there is no
        /// destination or size field.
        /// </summary>
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, byte[] payload)
        {
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, Payload)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, payload);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);


            // This label is the same one the destination-and-payload overload logs, so these log
            // entries do not show which of the two overloads ran.
            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, Payload)", "EXIT");

            return response;

        }

        /// <summary>
        /// Sends the eight-byte header of command ID, login handle, destination and payloadSize,
        /// followed by payloadSize bytes of payload from offset 8.
        /// </summary>
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, ushort destination, ushort payloadSize, byte[] payload)
        {
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, destination, payloadSize, payload);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "EXIT");

            return response;

        }

        /// <summary>
        /// Same as the destination-and-payload-size overload, except that the reserved byte at
        /// offset 6 pushes the size field to offsets 7 and 8 and the payload to offset 9.
        /// </summary>
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, ushort destination, byte reserved, ushort payloadSize, byte[] payload)
        {
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, destination, reserved, payloadSize, payload);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "EXIT");

            return response;

        }

        //Provides an interface for the call using the version 2 interface
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, ushort destination)
        {
            // Sends a six-byte frame of command ID, login handle and destination, with no payload.
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, destination);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "EXIT");

            return response;
        }

        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, ushort destination, byte reserved, ushort payloadSize)
        {
            // Sends only the nine-byte header of the reserved variant: payloadSize is written, but
            // no payload bytes follow it.
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, destination, reserved, payloadSize);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "EXIT");

            return response;

        }

		//Provides an interface for the call using the version 2 interface
        internal static CommandResponseInfo PerformCommand(USBProgrammer programmer, ushort command,
            uint loginHandle, byte slaveAddress, ushort payloadSize, byte channel, byte[] payload = null)
        {
            // Slave-address frame: command ID, login handle, slave address at 4, payload size at 5
            // and 6, channel at 7, then the payload from 8 when one is given. When payload is
            // null, the eight-byte header is sent alone and still carries payloadSize.
            byte[] commandBuffer = null;

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "ENTER");

            commandBuffer = CommandRequestInfo.BuildCommand(command, loginHandle, slaveAddress, payloadSize, channel, payload);

            CommandResponseInfo response = ExecuteCommand(programmer, commandBuffer, command);

            Logger.Instance.Log(ClassName, "PerformCommand(Command, LoginHandle, ...)", "EXIT");

            return response;
        }

        /// <summary>
        /// Performs the actual execution of the request to the USB programmer DLL
        /// </summary>
        /// <param name="programmer">object to be used to talk to the programmer</param>
        /// <param name="commandBuffer">buffer which is to be transmitted on the port</param>
        /// <param name="command">the command number as defined in the programmer spec</param>
        /// <returns>response object from the programmer</returns>
        internal static CommandResponseInfo ExecuteCommand(USBProgrammer programmer, byte[] commandBuffer,
            ushort command)
        {

            // Stays 0 if nothing is read, in which case the method skips all checks and returns
            // null.
            uint bytes_received = 0;
            byte[] data_received = null;
            CommandResponseInfo response = null;

            Logger.Instance.Log(ClassName, "ExecuteCommand", "ENTER");

            //Step 1 -> Send the command
            programmer.SendData(commandBuffer, (uint)commandBuffer.Length);

            //Step 2 -> Get the response
            data_received = new byte[(int)programmer.GetMaxRespMsgSize() + FUDGE_MAX_MESSAGE_SIZE];
            // The receive buffer allocated above holds the programmer's reported maximum response
            // size plus FUDGE_MAX_MESSAGE_SIZE (255) bytes; GetData fills it and returns how many
            // bytes arrived. Example: a reported maximum of 64 gives a 319-byte buffer.
            bytes_received = programmer.GetData(data_received, (uint)data_received.Length);

            //Step 3 -> Process the response
            if (bytes_received > 0)
            {
                // The whole buffer and the received count are passed on, and CommandResponseInfo
                // does the parsing into CommandID, Result and StatusByte.
                response = new CommandResponseInfo(data_received, bytes_received);

                // The reply must echo the request's command ID; a reply carrying another ID is
                // logged with both values and rejected.
                if (response.CommandID != command)
                {
                    Logger.Instance.Log(ClassName, "ExecuteCommand",
                        "Request Command ID -> " + command.ToString(CultureInfo.InvariantCulture) +
                        "Response Command ID -> " + response.CommandID.ToString(CultureInfo.InvariantCulture));

                    var ex = new ProgrammerCommunicationException("Request/Response Command ID mismatch");

                    Logger.Instance.Log(ClassName, "ExecuteCommand", ex);

                    throw ex;
                }

				// A non-zero Result is a failure code from the programmer; it is logged and
				// carried in the exception as an int.
				if ((int)response.Result != 0)
                {
                    Logger.Instance.Log(ClassName, "ExecuteCommand",
                        "Command Result -> " + response.Result);

                    var ex = new ProgrammerCommunicationException("Request failure result from programmer: " + response.Result,
                        (int)response.Result);

                    Logger.Instance.Log(ClassName, "ExecuteCommand", ex);

                    throw ex;
                }

				// This check is reached only when Result is zero, so the message and code built
				// here carry 0; what StatusByte reflects is decided inside CommandResponseInfo.
				if (response.StatusByte == false)
                {
                    Logger.Instance.Log(ClassName, "ExecuteCommand",
                        "Command Result -> " + response.Result);

                    var ex = new ProgrammerCommunicationException("Request failure result from programmer: " + response.Result,
                        (int)response.Result);

                    Logger.Instance.Log(ClassName, "ExecuteCommand", ex);

                    throw ex;
                }
            }

            Logger.Instance.Log(ClassName, "ExecuteCommand", "EXIT");

            // Null when GetData returned 0 bytes; otherwise a response that passed all three
            // checks.
            return response;

        }

        internal static byte[] BuildCommand(ushort command)
        {
            // A command-only frame is exactly two bytes. Example: command 7 gives {0x07, 0x00},
            // and command 0x0102 gives {0x02, 0x01}.
            byte[] commandBuffer = new byte[(int)CommandRequestSize.MinimumHdrSize];

            Logger.Instance.Log(ClassName, "BuildCommand(Command)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            // The low byte goes to index 0 and the high byte to index 1, the reverse of the other
            // two-byte fields in this class.
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand(Command)", "EXIT");

            return commandBuffer;
        }

        internal static byte[] BuildCommand(ushort command, uint loginHandle)
        {
            // Four bytes: the command ID, then the login handle.
            byte[] commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize + (int)CommandRequestSize.SizeOfLoginHandle)];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            // Only bits 0 to 15 of the uint handle are sent, high byte first. Example: 0x00012345
            // is written as 0x23, 0x45, and the 0x01 above bit 15 is dropped.
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle)", "EXIT");
                
            return commandBuffer;
        }
        
        internal static byte[] BuildCommand(ushort command, uint loginHandle,
            ushort destination, byte[] payload)
        {
            // Six header bytes plus the payload. payload.Length is read here, so a null payload
            // throws NullReferenceException before anything is written.
            byte[] commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize
                + (int)CommandRequestSize.SizeOfLoginHandle
                + (int)CommandRequestSize.SizeOfDestinationAddress + payload.Length)];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, Login Handle, Payload)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the destination field");
            // The destination goes high byte first at offsets 4 and 5. Example: 0x0A0B becomes
            // 0x0A, 0x0B.
            commandBuffer[(int)CommandRequestIndex.DestinationUpperByte] = (byte)(destination >> 8);
            commandBuffer[(int)CommandRequestIndex.DestinationLowerByte] = (byte)(destination);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload");
            // The target offset works out to 8 - 2 = 6, the first byte after the destination. The
            // whole payload is copied, so it fills the buffer exactly to its end.
            Array.Copy(payload, 0, commandBuffer, (int)CommandRequestIndex.Payload_HandleDestPayloadSize - (int)CommandRequestSize.SizeOfPayloadSize,
                payload.Length);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, Payload Size, Payload)", "EXIT");

            return commandBuffer;
        }
        
        internal static byte[] BuildCommand(ushort command, uint loginHandle, byte[] payload)
        {
            // Sized from the payload start index: 4 header bytes plus payload.Length, so a
            // three-byte payload gives a seven-byte frame.
            byte[] commandBuffer = new byte[(int)CommandRequestIndex.Payload_AfterLoginHandle + payload.Length];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, Login Handle, Payload)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload");
            // The payload starts right after the login handle; no destination or size field is
            // written.
            Array.Copy(payload, 0, commandBuffer, (int)CommandRequestIndex.Payload_AfterLoginHandle,
                payload.Length);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, Payload Size, Payload)", "EXIT");

            return commandBuffer;
        }

        internal static byte[] BuildCommand(ushort command, uint loginHandle,
            ushort destination, ushort payloadSize, byte[] payload)
        {
            // Eight header bytes plus payload.Length; the buffer length follows the array, not
            // payloadSize.
            byte[] commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize
                + (int)CommandRequestSize.SizeOfLoginHandle
                + (int)CommandRequestSize.SizeOfDestinationAddress 
                + (int)CommandRequestSize.SizeOfPayloadSize + payload.Length)];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the destination field");
            commandBuffer[(int)CommandRequestIndex.DestinationUpperByte] = (byte)(destination >> 8);
            commandBuffer[(int)CommandRequestIndex.DestinationLowerByte] = (byte)(destination);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload size field");
            // The payload size sits at offsets 6 and 7, high byte first. Example: 300 (0x012C)
            // becomes 0x01, 0x2C.
            commandBuffer[(int)CommandRequestIndex.PayloadSizeUpperByte_HandleDest] = (byte)(payloadSize >> 8);
            commandBuffer[(int)CommandRequestIndex.PayloadSizeLowerByte_HandleDest] = (byte)(payloadSize);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload");
            // Copies payloadSize bytes, not payload.Length. If payloadSize is larger than the
            // array, Array.Copy throws ArgumentException; if it is smaller, the trailing bytes of
            // the buffer stay zero while the size field still states payloadSize.
            Array.Copy(payload, 0, commandBuffer, (int)CommandRequestIndex.Payload_HandleDestPayloadSize,
                payloadSize);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "EXIT");

            return commandBuffer;
        }

        internal static byte[] BuildCommand(ushort command, uint loginHandle,
            ushort destination, byte reserved, ushort payloadSize, byte[] payload)
        {
            // The extra 1 holds the reserved byte, giving a nine-byte header before the payload.
            byte[] commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize
                + (int)CommandRequestSize.SizeOfLoginHandle
                + (int)CommandRequestSize.SizeOfDestinationAddress 
                + (int)CommandRequestSize.SizeOfPayloadSize + 1 + payload.Length)];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the destination field");
            commandBuffer[(int)CommandRequestIndex.DestinationUpperByte] = (byte)(destination >> 8);
            commandBuffer[(int)CommandRequestIndex.DestinationLowerByte] = (byte)(destination);

            // The reserved byte takes offset 6, where the layout without it stores the size upper
            // byte, so the size field and the payload below each start one byte later.
            commandBuffer[(int)CommandRequestIndex.PayloadSizeUpperByte_HandleDest] = reserved;

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload size field");
            // The size lands at offsets 7 and 8, high byte first.
            commandBuffer[(int)CommandRequestIndex.PayloadSizeUpperByte_HandleDest + 1] = (byte)(payloadSize >> 8);
            commandBuffer[(int)CommandRequestIndex.PayloadSizeLowerByte_HandleDest + 1] = (byte)(payloadSize);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload");
            // The payload starts at offset 9, and payloadSize bytes are copied, with the same
            // length rules as the overload without the reserved byte.
            Array.Copy(payload, 0, commandBuffer, (int)CommandRequestIndex.Payload_HandleDestPayloadSize + 1,
                payloadSize);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "EXIT");

            return commandBuffer;
        }

        //Provides an interface for the call using the version 2 interface
        internal static byte[] BuildCommand(ushort command, uint loginHandle,
            ushort destination)
        {
            // Six bytes: command ID, login handle and destination, with no payload.
            byte[] commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize
                + (int)CommandRequestSize.SizeOfLoginHandle
                + (int)CommandRequestSize.SizeOfDestinationAddress)];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the destination field");
            commandBuffer[(int)CommandRequestIndex.DestinationUpperByte] = (byte)(destination >> 8);
            commandBuffer[(int)CommandRequestIndex.DestinationLowerByte] = (byte)(destination);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "EXIT");

            return commandBuffer;
        }

        //Provides an interface for the call using the version 2 interface
        internal static byte[] BuildCommand(ushort command, uint loginHandle,
            ushort destination, byte reserved, ushort payloadSize)
        {
            // The same nine-byte header as the reserved variant with a payload, but nothing
            // follows it.
            byte[] commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize
                + (int)CommandRequestSize.SizeOfLoginHandle
                + (int)CommandRequestSize.SizeOfDestinationAddress 
                + (int)CommandRequestSize.SizeOfPayloadSize + 1)];

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the destination field");
            commandBuffer[(int)CommandRequestIndex.DestinationUpperByte] = (byte)(destination >> 8);
            commandBuffer[(int)CommandRequestIndex.DestinationLowerByte] = (byte)(destination);

            // Offset 6 holds reserved, so the size is written at offsets 7 and 8.
            commandBuffer[(int)CommandRequestIndex.PayloadSizeUpperByte_HandleDest] = reserved;

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload size field");
            commandBuffer[(int)CommandRequestIndex.PayloadSizeUpperByte_HandleDest + 1] = (byte)(payloadSize >> 8);
            commandBuffer[(int)CommandRequestIndex.PayloadSizeLowerByte_HandleDest + 1] = (byte)(payloadSize);

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "EXIT");

            return commandBuffer;
        }
        //Provides an interface for the call using the version 2 interface
        internal static byte[] BuildCommand(ushort command, uint loginHandle,
            byte slaveAddress, ushort payloadSize, byte channel, byte[] payload)
        {
            byte[] commandBuffer;

            // The buffer is sized from payloadSize when a payload is given, and to the 8-byte
            // header otherwise. Example: payloadSize 3 with a three-byte payload gives an 11-byte
            // frame with the payload at offsets 8 to 10.
            if (payload != null)
            {
                commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize +
                    (int)CommandRequestSize.SizeOfLoginHandle +
                    (int)CommandRequestSize.SizeOfPayloadSize +
                    (int)CommandRequestSize.SizeOfSlaveAddress +
                    (int)CommandRequestSize.SizeOfChannel + payloadSize)];
            }
            else
            {
                commandBuffer = new byte[((int)CommandRequestSize.MinimumHdrSize +
                    (int)CommandRequestSize.SizeOfLoginHandle +
                    (int)CommandRequestSize.SizeOfPayloadSize +
                    (int)CommandRequestSize.SizeOfSlaveAddress +
                    (int)CommandRequestSize.SizeOfChannel)];
            }

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "ENTER");

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the command field");
            commandBuffer[(int)CommandRequestIndex.CommandIDUpperByte] = (byte)command;
            commandBuffer[(int)CommandRequestIndex.CommandIDLowerByte] = (byte)(command >> 8);
            
            Logger.Instance.Log(ClassName, "BuildCommand", "Set the login handle field");
            commandBuffer[(int)CommandRequestIndex.LoginHandleUpperByte] = (byte)(loginHandle >> 8);
            commandBuffer[(int)CommandRequestIndex.LoginHandleLowerByte] = (byte)(loginHandle);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the Slave Address field");
            // In this layout, offset 4 is a single slave address byte, so the payload size moves
            // to offsets 5 and 6, unlike in the destination layouts.
            commandBuffer[(int)CommandRequestIndex.SlaveAddress] = slaveAddress;

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload size field");
            commandBuffer[(int)CommandRequestIndex.PayloadSizeUpperByte_HandleSlaveAdd] = (byte)(payloadSize >> 8);
            commandBuffer[(int)CommandRequestIndex.PayloadSizeLowerByte_HandleSlaveAdd] = (byte)(payloadSize);

            Logger.Instance.Log(ClassName, "BuildCommand", "Set the channel field");
            // The channel sits at offset 7, between the size field and the payload.
            commandBuffer[(int)CommandRequestIndex.Channel] = channel;

            // When payload is null, payloadSize is still written into the header, but no bytes
            // follow it.
            if (payload != null)
            {
                Logger.Instance.Log(ClassName, "BuildCommand", "Set the payload");
                // Copies payloadSize bytes; a payload shorter than payloadSize makes Array.Copy
                // throw ArgumentException.
                Array.Copy(payload, 0, commandBuffer, (int)CommandRequestIndex.Payload_AfterChannel,
                    payloadSize);
            }

            Logger.Instance.Log(ClassName, "BuildCommand(Command, LoginHandle, ...)", "EXIT");

            return commandBuffer;
        }

        /// <summary>
        /// Reads two bytes as a big-endian value: {0x01, 0x2C} at dataStartIndex gives 300. Both
        /// dataStartIndex and the next index must lie inside the array.
        /// </summary>
        internal static ushort GetUInt16FromByteBuffer(byte[] data, int dataStartIndex)
        {
            return (ushort)((data[dataStartIndex] << 8) | (data[dataStartIndex + 1]));
        }

        /// <summary>
        /// Writes the value high byte first, the inverse of GetUInt16FromByteBuffer, so 300 becomes
        /// 0x01 then 0x2C. This order matches the login handle, destination and size fields, not
        /// the command ID.
        /// </summary>
        internal static void CopyUInt16ToByteBuffer(byte[] data, int dataStartIndex, ushort inputValue)
        {
                data[dataStartIndex] = (byte)((inputValue >> 8) & 0xFF);
                data[dataStartIndex + 1] = (byte)(inputValue & 0xFF);
        }
    }
}
