using System;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Wraps command 0x1A. It returns a signed voltage offset built from a sign byte and a
    /// magnitude byte in the response.
    /// </summary>
    internal class GetVoltageCalOffsetCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "GetVoltageCalOffsetCommand";

        #region Enumerations

        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Command ID for the Get Voltage CalibrationOffset command
            /// </summary>
            CommandID = 0x1A,

            /// <summary>
            /// Size of the payload in the response data
            /// </summary>
            OutputResponse_PayloadSize = 5,

            /// <summary>
            /// Index in the payload for the result sign byte
            /// </summary>
            OutputResponse_ResultSignByte = 2,

            /// <summary>
            /// Index in the payload for the result signed voltage offset
            /// </summary>
            OutputResponse_ResultVoltageOffset = 3
        }

        #endregion Enumerations

        #region Properties

        /// <summary>
        /// Gets the class name of this command
        /// </summary>
        private static string ClassName
        {
            get
            {
                return myClassName;
            }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Creates a new instance of GetVoltageCalOffsetCommand
        /// </summary>
        private GetVoltageCalOffsetCommand()
        {
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Performs the Get Voltage Calibration Offset command.
        /// </summary>
        /// <param name="programmer">USBProgrammer object.</param>
        /// <returns>A signed value used to adjust the voltage offset.</returns>
        public static sbyte GetVoltageCalOffset(Interop.USBProgrammer programmer)
        {
            // The command needs the current login handle from the programmer, so a login must come
            // first.
            Logger.Instance.Log(ClassName, "GetVoltageCalOffset", "ENTER");
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle());
            sbyte offset = GetVoltageCalOffsetCommand.ProcessResponse(response);
            Logger.Instance.Log(ClassName, "GetVoltageCalOffset", "Performed a get voltage calibration offset command");
            Logger.Instance.Log(ClassName, "GetVoltageCalOffset", "EXIT");
            return offset;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Parses the response data into a signed offset value.
        /// </summary>
        /// <param name="response">The response from the USB programmer.</param>
        /// <returns>A signed offset value.</returns>
        private static sbyte ProcessResponse(CommandResponseInfo response)
        {
            // Starts at zero. This value is returned only on a successful parse, because the
            // short-payload branch throws.
            sbyte calibrationOffset = 0;

            // The payload must reach at least index 4, which covers the sign byte at index 2 and
            // the value byte at index 3.
            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                byte signByte = response.Payload[(int)Constants.OutputResponse_ResultSignByte];
                // The value byte is read as a signed byte, so 0xFB becomes -5 before the sign byte
                // is applied.
                calibrationOffset = (sbyte)response.Payload[(int)Constants.OutputResponse_ResultVoltageOffset];

                // A sign byte of zero negates the value. For example, value byte 0x05 with sign 0
                // returns -5, and with sign 1 it returns +5.
                if (signByte <= 0)
                {
                    calibrationOffset = (sbyte)(0 - calibrationOffset);
                }
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString());
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }

            return calibrationOffset;
        }

        #endregion Private Methods
    }
}
