/*
 * Sends the set-serial-number command with the login handle, password, serial length and serial
 * bytes, then checks the reply. A reply payload shorter than three bytes is logged and raised as
 * InvalidDataException. Otherwise the reply's status byte is read, but the public method returns
 * nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>SetSerialNumberCommand</c> takes care of executing SetSerialNumber command and parsing response
    /// </summary>
    class SetSerialNumberCommand
    {
        #region Properties
        private const string myClassName = "SetSerialNumberCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x14,
            OutputResponse_PayloadSize = 3,
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The private constructor leaves the static SetSerialNumber as the only way in.
        /// </summary>
        private SetSerialNumberCommand() { }
        #endregion

        #region Set Serial number command external function

        /// <summary>
        /// <c> SetSerialNumber </c> method takes care of required preparation for execution requested command.
        /// This command sets the serial number of the USBSPPRGR 
        /// </summary>
        public static void SetSerialNumber(Interop.USBProgrammer programmer, ushort password, byte[] serialNumber)
        {
            Logger.Instance.Log(ClassName, "SetSerialNumber", "ENTER");

            // The length goes out as a ushort ahead of the bytes; a null serialNumber throws here,
            // before any command is sent.
            var response = CommandRequestInfo.PerformCommand(programmer,(ushort)Constants.CommandID, programmer.GetLoginHandle(), password, (ushort) serialNumber.Length, serialNumber);

            Logger.Instance.Log(ClassName, "SetSerialNumber", "Performed a Set Serial Number command");

            ProcessResponse(response);
            Logger.Instance.Log(ClassName, "SetSerialNumber", "EXIT");


        }
        #endregion
        #region Private Functions

        private static bool ProcessResponse(CommandResponseInfo response)
        {

            var result = false;

            // For example, a reported payload size of 2 logs and throws, while a size of 3 or more
            // returns StatusByte.
            if (response.PayloadSize >= (byte) Constants.OutputResponse_PayloadSize)
            {
                result = response.StatusByte;
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                // This is the aliased InvalidDataException imported above, not the System.IO one.
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
            return result;

        }
        #endregion
    }
}
