using System;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Logical representation of the Reset command for the USB speed port programmer
    /// </summary>
    internal class ResetCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "ResetCommand";

        #region Enumerations
        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            ///  Command ID for the reset command
            /// </summary>
            CommandID = 0x00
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
        /// Creates a new instance of ResetCommand
        /// </summary>
        private ResetCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// public interface to the Reset command signature
        /// </summary>
        /// <param name="programmer">USBProgrammer object.</param>
        public static void Reset(Interop.USBProgrammer programmer)
        {
            Logger.Instance.Log(ClassName, "Reset", "ENTER");
            // Command 0x00 is sent with no login handle. The response is not read, so the method
            // returns even if the device reports a failure.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID);
            Logger.Instance.Log(ClassName, "Reset", "Performed a reset command");
            Logger.Instance.Log(ClassName, "Reset", "EXIT");
        }
        #endregion Public Methods
    }
}
