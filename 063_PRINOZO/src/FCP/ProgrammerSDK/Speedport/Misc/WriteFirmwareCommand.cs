using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>WriteFirmwareCommand</c> takes care of executing Write Firmware command and 
    ///  parsing response
    /// </summary>
    class WriteFirmwareCommand
    {
        #region Properties
        private const string myClassName = "WriteFirmwareCommand";
        private static string ClassName => myClassName;
        #endregion
        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x12,

        }
        #endregion
        #region Constructors
        private WriteFirmwareCommand() { }
        #endregion


        #region WriteFirmware external function
        /// <summary>
        /// <c> Write FirmwareCommand </c> method takes care of required preparation for execution requested command.
        /// This command is used to reprogram firmware EEPROM content but USBSPPRGR has to validate all firmware assets 
        /// before writing into memory  
        /// </summary>

        public static void WriteFirmware(Interop.USBProgrammer programmer,ushort memoryBlock, byte[] data)
        {
            Logger.Instance.Log(ClassName, "WriteFirmware", "ENTER");

            // This sends the same layout as WriteEEPROM under command 0x12, but the reply is
            // ignored, so a rejected image is not reported.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), memoryBlock, (byte)0, (ushort)data.Length, data);

            Logger.Instance.Log(ClassName, "WriteFirmware", "Performed a Write firmware command");

            Logger.Instance.Log(ClassName, "WriteFirmware", "EXIT");
        }
        #endregion
    }
}
