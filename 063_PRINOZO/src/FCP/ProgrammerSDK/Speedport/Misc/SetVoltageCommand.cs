using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>SetVoltageCommand</c> takes care of executing SetVoltage command and parsing response
    /// </summary>
    class SetVoltageCommand
    {
        #region Properties
        private const string myClassName = "SetVoltageCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x20,
        }
        #endregion

        #region Constructors
        private SetVoltageCommand() { }
        #endregion


        #region Set Voltage command external function

        /// <summary>
        /// <c> Set Voltage command </c> method takes care of required preparation for execution requested command.
        /// This command is used to control the voltage of digital pot DAC most of the calculation are done in 
        /// programmer for setting voltage 
        /// </summary>
        public static void SetVoltage(Interop.USBProgrammer programmer, ushort voltage)
        {
            // No reply is checked, so an out-of-range voltage fails silently at this level.
            Logger.Instance.Log(ClassName, "SetVoltage", "ENTER");

            // The voltage is encoded with BitConverter in machine byte order, whereas
            // SetVoltageCommand30 encodes it with CopyUInt16ToByteBuffer; the two can differ in
            // byte order.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), BitConverter.GetBytes(voltage));

            Logger.Instance.Log(ClassName, "SetVoltage", "Performed a set voltage command");

            Logger.Instance.Log(ClassName, "SetVoltage", "EXIT");

        }
        #endregion

    }

}
