/*
 * Sets a signed voltage calibration offset by sending command 0x19 with the login handle, password
 * and a two-byte sign-and-magnitude value, then checks the reply. The reply must report at least
 * three payload bytes, and its third byte must not be one of three rejected result codes. Either
 * failure is logged and thrown, so returning normally means the programmer accepted the value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>SetVoltageCalOffset</c> takes care of executing SetVoltageCalOffsetCommand command and parsing response
    /// </summary>
    class SetVoltageCalOffsetCommand
    {
        #region Properties
        private const string myClassName = "SetVoltageCalOffsetCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x19,
            OutputResponse_PayloadSize = 3,
            OutputResponse_ResultCodeIndex = 2,
        }
        #endregion

        #region Constructors
        private SetVoltageCalOffsetCommand() { }
        #endregion

        #region Set Voltage Cal Offset command external function

        /// <summary>
        /// <c> SetVoltageCalOffset </c> method takes care of required preparation for execution requested command. 
        /// This command sets the value of the calibration offset for V-hi. 
        /// This command is for the engineering tool and can only be executed once per session
        /// </summary>

        public static void SetVoltageCalOffset(Interop.USBProgrammer programmer, ushort password, sbyte voltageCalOffset)
        {
            Logger.Instance.Log(ClassName, "SetVoltageCalOffset", "ENTER");


            byte[] parameters;
            
            // The offset goes out as a sign flag then a magnitude: -5 becomes {0, 5}, 12 becomes
            // {1, 12}, and 0 takes the non-negative branch as {1, 0}. Math.Abs throws
            // OverflowException for -128, so usable offsets run from -127 to 127.
            if (voltageCalOffset < 0)
            {
                parameters = new byte[] { 0, (byte)(Math.Abs(voltageCalOffset)) };
            }
            else
            {
                parameters = new byte[] { 1, (byte)(voltageCalOffset) };
            }

            var response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), password, parameters);
            ProcessResponse(response);

            // Reached only when ProcessResponse did not throw, so this log line marks a success.
            Logger.Instance.Log(ClassName, "SetVoltageCalOffset", "Performed a set voltage calibration offset command");

            Logger.Instance.Log(ClassName, "SetVoltageCalOffset", "EXIT");

        }
        #endregion
        #region Private Functions

        private static void ProcessResponse(CommandResponseInfo response)
        {

            if (response.PayloadSize >= (byte)Constants.OutputResponse_PayloadSize)
            {
                // The size check above keeps index 2 inside the reported payload.
                byte resultCode = response.Payload[(int)Constants.OutputResponse_ResultCodeIndex];
                switch (resultCode)
                {
                    // Only codes 0x07, 0x08 and 0x09 are rejected with ProgrammerException; every
                    // other code, known or not, falls through as success.
                    case 0x07:
                    case 0x08:
                    case 0x09:
                        Logger.Instance.Log(ClassName, "ProcessResponse", string.Format(CultureInfo.InvariantCulture, "Invalid status code: Code is :{0}", resultCode));
                        throw new ProgrammerException("Invalid data from the USB speed port programmer");
                    default:
                        break;
                }
            }
            else
            {
                // A short reply raises the aliased InvalidDataException instead, so callers can
                // tell a malformed reply from a rejected code.
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString());
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }

        }
        #endregion

    }
}
