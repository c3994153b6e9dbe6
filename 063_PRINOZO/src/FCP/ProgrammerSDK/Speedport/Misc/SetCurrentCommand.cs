using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>SetCurrentCommand</c> takes care of executing SetCurrent command and parsing response
    /// </summary>
    class SetCurrentCommand
    {
        #region Properties
        private const string myClassName = "SetCurrentCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x21,
        }
        #endregion

        #region Constructors
        private SetCurrentCommand() { }
        #endregion


        #region Set Current command external function
        /// <summary>
        /// <c> Set Current command </c> method takes care of required preparation for execution requested command.
        /// This command is used to control the current set by PWM.Current is controlled by setting a pot on 
        /// digital pot DAC I2C bus command with precision of 0.1uA 
        /// </summary>
        public static void SetCurrent(Interop.USBProgrammer programmer, ushort current)
        {
            // The response is not read, so nothing here tells the caller whether the adapter
            // accepted the value.
            Logger.Instance.Log(ClassName, "SetCurrent", "ENTER");

            // BitConverter uses the machine byte order, which on the x86 and x64 targets of .NET
            // Framework puts the low byte first; a current of 0x0102 goes out as 02 01.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), BitConverter.GetBytes(current));

            Logger.Instance.Log(ClassName, "SetCurrent", "Performed a set current command");

            Logger.Instance.Log(ClassName, "SetCurrent", "EXIT");

        }
        #endregion

    }

}
