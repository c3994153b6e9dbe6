using System;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Logical representation of the Read I2C Line States command for the USB speed port programmer
    /// </summary>
    internal class ReadI2CLineStatesCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "ReadI2CLineStatesCommand";

        #region Enumerations
        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            ///  Command ID for the Read I2C Line States command
            /// </summary>
            CommandID = 0x33,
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
        /// Creates a new instance of ReadI2CLineStatesCommand
        /// </summary>
        public ReadI2CLineStatesCommand()
        {
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// The Read I2C Line States command implementation.
        /// </summary>
        /// <param name="programmer">The USBProgrammer object.</param>
        /// <param name="channelRight">The i2c right channel.</param>
        /// <param name="channelLeft">The i2c left channel.</param>
        /// <returns>payload containing i2c states from response</returns>
        public static byte[] PerformReadI2CLineStates(Interop.USBProgrammer programmer, byte channelRight, byte channelLeft)
        {
            Logger.Instance.Log(ClassName, "PerformReadI2CLineStates", "ENTER");
            // The right channel goes first and the left second. Swapping the parameters swaps the
            // lines that are read.
            byte[] commandPayLoad = { channelRight, channelLeft };
            CommandResponseInfo response = CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), commandPayLoad);
            Logger.Instance.Log(ClassName, "PerformReadI2CLineStates", "Performed Read I2C Line States  command");
            Logger.Instance.Log(ClassName, "PerformReadI2CLineStates", "EXIT");
            // The raw payload is returned with no size or result check, so the caller must parse
            // and validate it.
            return response.Payload;
        }
        #endregion
    }
}
