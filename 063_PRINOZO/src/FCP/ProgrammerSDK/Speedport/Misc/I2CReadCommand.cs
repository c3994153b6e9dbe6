using System;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.Common.Extensions.System;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Logical representation of the I2C Read command for the USB speed port programmer
    /// </summary>
    internal class I2CReadCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "I2CReadCommand";

        #region Private Data Members
        /// <summary>
        /// Data read by the I2C Read Command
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
            ///  Command ID for the I2C Read command
            /// </summary>
            CommandID = 0x32,
            /// <summary>
            /// Offset to get the data in the resultant byte data.
            /// </summary>
            OutputResponse_StartIndex = 9,
            /// <summary>
            /// Size of the payload in the response data
            /// </summary>
            OutputResponse_PayloadSize = 9,
            /// <summary>
            /// Offset to get the result code in the resultant byte data.
            /// </summary>
            OutputResponse_ResultCodeIndex = 6,
            /// <summary>
            /// Offset to get the number of bytes read.
            /// </summary>
            OutputResponse_BytesReadStartIndex = 7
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

        /// <summary>
        /// Gets or sets the data read.
        /// </summary>
        private byte[] DataRead
        {
            get
            {
                return m_DataRead;
            }

            set
            {
                m_DataRead = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of I2CReadCommand
        /// </summary>
        public I2CReadCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// The I2C Read command implementation.
        /// </summary>
        /// <param name="programmer">USBProgrammer object.</param>
        /// <param name="channel">The i2c channel.</param>
        /// <param name="slaveAddress">The slave address during an i2c operation.</param>
        /// <param name="numberOfBytesToRead">The number of bytes to read.</param>
        public byte[] I2CRead(Interop.USBProgrammer programmer, byte channel, byte slaveAddress, UInt16 numberOfBytesToRead)
        {
            Logger.Instance.Log(ClassName, "I2CRead", "ENTER");
            // The argument order is login handle, slave address, byte count, then channel. The
            // request layout depends on this order.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), slaveAddress, numberOfBytesToRead, channel);
            Logger.Instance.Log(ClassName, "I2CRead", $"Performed an I2C Read command on Channel 0x{channel:X2} Address 0x{slaveAddress:X2}");

            // With a null response nothing is parsed. The caller then gets the DataRead from an
            // earlier call on this instance, or null.
            if (response != null)
            {
                ProcessResponse(response, numberOfBytesToRead, channel);
            }
            Logger.Instance.Log(ClassName, "I2CRead", "EXIT");
            return this.DataRead;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Parses the response received from the I2C Read command.
        /// </summary>
        /// <param name="response">The response received from programmer.</param>
        /// <param name="numberOfBytesToRead">The number of bytes to read.</param>
        /// <param name="channel">The i2c channel.</param>
        private void ProcessResponse(CommandResponseInfo response, UInt16 numberOfBytesToRead, byte channel)
        {
            byte[] dataRead;
            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                // BitConverter.ToBoolean reads the single result byte at index 6. Zero means
                // success, and any nonzero code is an error.
                if (!BitConverter.ToBoolean(response.Payload, (int)Constants.OutputResponse_ResultCodeIndex))
                {
                    // The buffer length comes from the byte count the device reports at indices 7
                    // and 8, not from the count that was requested.
                    int bytesRead = Math.Min((int)CommandRequestInfo.GetUInt16FromByteBuffer(response.Payload, (int)Constants.OutputResponse_BytesReadStartIndex), response.Payload.Length - (int)Constants.OutputResponse_StartIndex);
                    dataRead = new byte[bytesRead];
                    //get data from payload minus size of header
                    Array.Copy(response.Payload, (int)Constants.OutputResponse_StartIndex, dataRead, 0, bytesRead);
                    // An empty read is logged as "No data" rather than as an empty hex string.
                    string data = dataRead == null || dataRead.Length < 1 ? "No data" : dataRead.ToHexString(" ");
                    Logger.Instance.Log(ClassName, "ProcessResponse", $"Data read on Channel 0x{channel:X2} <- {data}");
                }
                else
                {
                    // Turns the nonzero result code into a channel-specific exception, so an I2C
                    // failure is never returned as data.
                    throw CommandResponseInfo.CreateException(response.Payload[(int)Constants.OutputResponse_ResultCodeIndex], ClassName, channel);
                }
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }

            // DataRead is set only after a successful parse. Both error branches throw before
            // reaching this line.
            this.DataRead = dataRead;
        }
        #endregion
    }
}
