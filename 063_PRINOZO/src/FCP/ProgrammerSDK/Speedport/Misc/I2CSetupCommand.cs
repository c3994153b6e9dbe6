using PRINOZO.FCP.Programmers.Speedport.Exceptions;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Logical representation of the I2C Setup command for the USB speed port programmer
    /// </summary>
    internal class I2CSetupCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "I2CSetupCommand";

        #region Enumerations
        /// <summary>
        /// Enum defines constants used in this command.
        /// </summary>
        private enum Constants
        {
            /// <summary>
            ///  Command ID for the I2C Setup command
            /// </summary>
            CommandID = 0x30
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
        private I2CSetupCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// The I2C Setup command implementation.
        /// </summary>
        /// <param name="programmer">The USBProgrammer object.</param>
        /// <param name="clockRate">The I2C clock rate.</param>
        /// <param name="writeTimeout">The I2C write timeout value.</param>
        /// <param name="readTimeout">The I2C read timeout value.</param>
        public static void SetI2C(Interop.USBProgrammer programmer, byte clockRate, byte writeTimeout, byte readTimeout)
        {
            // The payload is three bytes in a fixed order: clock rate, write timeout, then read
            // timeout. Reordering the parameters changes what the device receives.
            Logger.Instance.Log(ClassName, "SetI2C", "ENTER");
            byte[] commandPayLoad = { clockRate, writeTimeout, readTimeout };
            // The response is not inspected, so this method reports no device-side failure. Errors
            // can only come from PerformCommand itself.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), commandPayLoad);
            Logger.Instance.Log(ClassName, "SetI2C", "Performed an I2C Setup command");
            Logger.Instance.Log(ClassName, "SetI2C", "EXIT");
        }

        #endregion
    }
}
