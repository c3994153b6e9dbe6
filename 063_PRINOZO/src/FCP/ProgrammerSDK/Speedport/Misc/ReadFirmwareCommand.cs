using System;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Logical representation of the Read Firmware command for the USB speed port programmer
    /// </summary>
    internal class ReadFirmwareCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "ReadFirmwareCommand";

        #region Private Data members
        /// <summary>
        /// Data read by the Read Firmware Command
        /// </summary>
        private byte[] m_DataRead;

        #endregion

        #region Enumerations
        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            ///  Command ID for the Read Firmware command
            /// </summary>
            CommandID = 0x13,
            /// <summary>
            /// Offset to get the data in the resultant byte data.
            /// </summary>
            OutputResponse_StartIndex = 0x09,
            /// <summary>
            /// Size of the payload in the response data
            /// </summary>
            OutputResponse_PayloadSize = 0x09
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of this class
        /// </summary>
        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }

        private byte[] DataRead
        {
            get
            {
                return this.m_DataRead;
            }

            set
            {
                this.m_DataRead = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of ReadFirmwareCommand
        /// </summary>
        public ReadFirmwareCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// The Read Firmware command implementation.
        /// </summary>
        /// <param name="programmer">USBProgrammer object.</param>
        /// <param name="memoryBlock">The memory block.</param>
        /// <param name="numberOfBytesToRead">The number of bytes to read.</param>
        public byte[] ReadFirmware(Interop.USBProgrammer programmer, ushort memoryBlock, ushort numberOfBytesToRead)
        {
            Logger.Instance.Log(ClassName, "ReadFirmware", "ENTER");
            // Same layout as the EEPROM read, with command 0x13: login handle, memory block, a
            // zero byte, then byte count.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), memoryBlock, (byte)0x00, numberOfBytesToRead);
            Logger.Instance.Log(ClassName, "ReadFirmware", "Performed a Read Firmware command");

            this.ProcessResponse(response, numberOfBytesToRead);
            Logger.Instance.Log(ClassName, "ReadFirmware", "EXIT");
            return this.DataRead;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Parses the response received from the Read Firmware command.
        /// </summary>
        /// <param name="response">The response received from programmer.</param>
        /// <param name="numberOfBytesToRead">The number of bytes to read.</param>
        private void ProcessResponse(CommandResponseInfo response, ushort numberOfBytesToRead)
        {
            // The output is sized by the requested count. If that count is 0, the result is an
            // empty array.
            byte[] dataRead = new byte[numberOfBytesToRead];
            // The payload must hold the 9-byte header plus the requested bytes before data is copied.
            if (response.PayloadSize >= (int)Constants.OutputResponse_PayloadSize + numberOfBytesToRead)
            {
                //get data from payload minus size of header
                Array.Copy(response.Payload, (int)Constants.OutputResponse_StartIndex, dataRead, 0, numberOfBytesToRead);
                Logger.Instance.Log(ClassName, "ProcessResponse", "Data read -> " + dataRead.ToString());
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");

            }

            // DataRead is set only after a successful copy. A short payload throws first.
            this.DataRead = dataRead;
        }
        #endregion
    }
}
