using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>SetPullupsCommand</c> takes care of executing SetPullup command and parsing response
    /// </summary>
    class SetPullupsCommand
    {
        #region Properties
        private const string myClassName = "SetPullupsCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x22,
        }
        #endregion

        #region Constructors
        private SetPullupsCommand() { }
        #endregion


        #region Set Pullups command external function

        /// <summary>
        /// <c> Set Pullups command </c> method takes care of required preparation for execution requested command.
        /// This command is used to control the pull-up states via pot this command will also set the pot on 
        /// digital pot DAC I2Cbus so that default case is no resistance and a max of 5k.Resistance controlled 
        /// by placing a resistance on I2C DAC 
        /// </summary>
        public static void SetPullups(Interop.USBProgrammer programmer, ushort resistance)
        {
            // No range check is made here; any ushort value is sent as given.
            Logger.Instance.Log(ClassName, "SetPullups", "ENTER");

            // The resistance goes out as two bytes in machine byte order, low byte first on the
            // usual x86 and x64 targets; 5000 becomes 88 13.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), BitConverter.GetBytes(resistance));

            Logger.Instance.Log(ClassName, "SetPullups", "Performed a set pullup command");

            Logger.Instance.Log(ClassName, "SetPullups", "EXIT");

        }
        #endregion

    }

}
