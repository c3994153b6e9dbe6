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
    /// Logical representation of the I2C Write command for the USB speed port programmer
    /// </summary>
    internal class I2CWriteCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "I2CWriteCommand";

        #region Enumerations
        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            ///  Command ID for the I2C Write command
            /// </summary>
            CommandID = 0x31,

            /// <summary>
            /// Size of the payload in the response data
            /// </summary>
            OutputResponse_PayloadSize = 8,

            /// <summary>
            /// Offset to get the result code in the resultant byte data.
            /// </summary>
            OutputResponse_ResultCodeIndex = 6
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

        #endregion

        #region Constructor
        /// <summary>
        /// Hide the default constructor
        /// </summary>
        private I2CWriteCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// The I2C Write command implementation.
        /// </summary>
        /// <param name="programmer">The USBProgrammer object.</param>
        /// <param name="channel">The i2c channel.</param>
        /// <param name="slaveAddress">The slave address to use in the i2c operation.</param>
        /// <param name="data">The data to write to the i2c bus via a programmer.</param>
        public static bool I2CWrite(Interop.USBProgrammer programmer, byte channel, byte slaveAddress, byte[] data)
        {
            // Wraps command 0x31. It writes the bytes in data to the given slave address on the
            // channel, using the current login handle.
            Logger.Instance.Log(ClassName, "I2CWrite", "ENTER");
            bool indicator;
            // The length is sent as a ushort, so the write is limited to 65535 bytes.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), slaveAddress, (ushort)data.Length, channel, data);
            // The written bytes are logged in hex, and an empty array is logged as "No data".
            string ledsToUpdate = data == null || data.Length < 1 ? "No data" : data.ToHexString(" ");
            Logger.Instance.Log(ClassName, "I2CWrite", $"Performed an I2C Write command to Channel 0x{channel:X2} Address 0x{slaveAddress:X2} -> {ledsToUpdate}");

            indicator = ProcessResponse(response, channel);
            Logger.Instance.Log(ClassName, "I2CWrite", "EXIT");
            return indicator;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines the result of the command and prints results onto the log
        /// </summary>
        /// <param name="response">Data returned from the I2C Write command</param>
        /// <param name="channel">The i2c channel.</param>
        private static bool ProcessResponse(CommandResponseInfo response, byte channel)
        {
            bool writeSuccess = false;
            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                // A zero result byte at index 6 means success.
                writeSuccess = !BitConverter.ToBoolean(response.Payload, (int)Constants.OutputResponse_ResultCodeIndex);

                // A nonzero result code always throws. This method therefore returns true or
                // throws, and never returns false.
                if (!writeSuccess)
                {
                    throw CommandResponseInfo.CreateException(response.Payload[(int)Constants.OutputResponse_ResultCodeIndex], ClassName, channel);
                }
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
            return writeSuccess;
        }
        #endregion
    }
}
