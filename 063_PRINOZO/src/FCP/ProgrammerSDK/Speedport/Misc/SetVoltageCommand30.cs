using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// class <c>SetVoltageCommand30</c> takes care of executing SetVoltage command and
    /// parsing response
    /// </summary>
    class SetVoltageCommand30
    {

        #region Properties
        private const string myClassName = "SetVoltageCommand30";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x24,
        }
        #endregion

        #region Constructors
        private SetVoltageCommand30() { }
        #endregion


        #region Set Voltage command external function

        /// <summary>
        /// <c> Set Voltage command </c> method takes care of required preparation for execution requested command.
        /// This command is used to control the voltage of digital pot DAC
        /// most of the calculation are done in programmer for setting voltage 
        /// </summary>
        public static void SetVoltage(Interop.USBProgrammer programmer, ushort voltage)
        {
            Logger.Instance.Log(ClassName, "SetVoltage", "ENTER");

            // array to hold voltage within a byte
            byte[] voltageArray = new byte[2];

            // The voltage is packed into two bytes by the shared helper, so its byte order matches
            // other protocol fields rather than the host order.
            CommandRequestInfo.CopyUInt16ToByteBuffer(voltageArray, 0, voltage);

            // This uses command 0x24, not the 0x20 of SetVoltageCommand, so the two classes reach
            // different adapter commands.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), voltageArray);

            Logger.Instance.Log(ClassName, "SetVoltage", "Performed a set voltage command");

            Logger.Instance.Log(ClassName, "SetVoltage", "EXIT");

        }
        #endregion
    }

}
