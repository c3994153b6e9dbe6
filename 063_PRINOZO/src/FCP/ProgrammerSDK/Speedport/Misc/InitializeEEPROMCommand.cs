using System;
using System.Globalization;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;
using InvalidDataException = PRINOZO.FCP.Programmers.Speedport.Exceptions.InvalidDataException;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Logical representation of the Initialize EEPROM command for the USB speed port programmer
    /// </summary>
    internal class InitializeEEPROMCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "InitializeEEPROMCommand";

        #region Enumerations
        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Command ID for the Initialize EEPROM command
            /// </summary>
            CommandID = 0xF0,
            /// <summary>
            /// Offset in resultant byte data that determines SUCCESS or Failure
            /// </summary>
            CmdResult_StartIndex = 2,
            /// <summary>
            /// expected size of resultant byte data for this command.
            /// </summary>
            OutputResponse_PayloadSize = 3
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
        /// Creates a new instance of InitializeEEPROMCommand
        /// </summary>
        public InitializeEEPROMCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// public interface to the InitializeEEPROMCommand signature
        /// </summary>
        /// <param name="programmer">USBProgrammer object.</param>
        /// <returns>Flag indicating whether the EEPROM was initialized successfully.</returns>
        public bool InitializeEEPROM(Interop.USBProgrammer programmer)
        {
            // Uses the class name as the method label in the log entries.
            Logger.Instance.Log(ClassName, myClassName, "ENTER");
            // Command 0xF0 is sent with the login handle and an empty command payload.
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle());
            Logger.Instance.Log(ClassName, myClassName, "Performed a Initialize EEPROM command");

            bool eepromInitialized = ProcessResponse(response);
            Logger.Instance.Log(ClassName, myClassName, "EXIT");
            return eepromInitialized;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Parses the response data
        /// </summary>
        /// <param name="response">The response object from the Initialize EEPROM command</param>
        /// <returns>Flag indicating whether the EEPROM was initialized successfully.</returns>
        private static bool ProcessResponse(CommandResponseInfo response)
        {
            byte resultCode;
            // If the payload is too short, an exception is thrown instead of false being returned.
            if (response.PayloadSize >= (ushort)Constants.OutputResponse_PayloadSize)
            {
                resultCode = response.Payload[(int)Constants.CmdResult_StartIndex];
            }
            else
            {
                Logger.Instance.Log(ClassName, "ProcessResponse", "Invalid response data (payload size)-> " + response.PayloadSize.ToString(CultureInfo.InvariantCulture));
                throw new InvalidDataException("Invalid data from the USB speed port programmer");
            }
            //EEPROM initialized successfully
            if (resultCode == 0)
            {
                return true;
            }
            // A nonzero result code returns false rather than throwing, so callers must check the
            // return value.
            return false;
        }
        #endregion
    }
}
