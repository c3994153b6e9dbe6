using System;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Representation of the Logout command
    /// </summary>
    internal class LogoutCommnad
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "LogoutCommnad";

        #region Enumerations
        /// <summary>
        /// Constants used in the logout command
        /// </summary>
        private enum Constants
        {
            CommandID = 0x05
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
        private LogoutCommnad()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// public interface to the Logout command signature
        /// </summary>
        /// <param name="programmer">USBProgrammer Object used to store the Login Handle</param>
        public static bool Logout(Interop.USBProgrammer programmer)
        {
            Logger.Instance.Log(ClassName, "Logout", "ENTER");
            // Sends the current login handle with command 0x05.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle());
            Logger.Instance.Log(ClassName, "Logout", "Performed a logout command");
            bool isLoggedOut = ProcessResponse(response);
            Logger.Instance.Log(ClassName, "Logout", "EXIT");
            return isLoggedOut;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Determines the result of the command and prints results onto the log
        /// </summary>
        /// <param name="response">Data returned from the logout command</param>
        private static bool ProcessResponse(CommandResponseInfo response)
        {
            // Success depends only on the response code. Only Ack returns true, and the payload is
            // never read.
            if (response.Result == CommandResult.USB_CMD_SUCCESS)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
