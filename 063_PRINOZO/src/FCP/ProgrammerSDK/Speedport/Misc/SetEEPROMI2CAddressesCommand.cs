using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Logging;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>SetEEPROMI2CAddressesCommand</c> takes care of executing SetEEPROMI2C command and parsing response
    /// </summary>
    class SetEEPROMI2CAddressesCommand
    {
        #region Properties
        private const string myClassName = "SetEEPROMI2CAddressesCommand";
        private static string ClassName => myClassName;
        #endregion

        #region Constants
        [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
        private enum Constants
        {
            // This is the command ID
            CommandID = 0x1B,
        }
        #endregion

        #region Constructors
        public SetEEPROMI2CAddressesCommand() { }
        #endregion


        #region Set EEPROMI2C external function

        /// <summary>
        /// <c> SetEEPROMI2CAddresses </c> method takes care of required preparation for execution requested command.
        /// This command is used to configure the I2C to communicate to a given set of EEPROMs, this is a general 
        /// command for setting all current,voltage DACs, PWM, firmware Location, etc.
        /// </summary>

        public void PerformSetEEPROMI2CAddresses(Interop.USBProgrammer programmer, byte bootEepromAddress, byte secondaryEepromAddress, byte dacAddress)
        {
            Logger.Instance.Log(ClassName, "SetEEPROMI2CAddresses", "ENTER");
            // Only 0x35 is mapped to the code 0x02; every other boot address, including a
            // valid-looking one, becomes 0x00.
            switch (bootEepromAddress)
            {
                case 0x35:
                    bootEepromAddress = 0x02;
                    break;
                default:
                    bootEepromAddress = 0x00;
                    break;
            }

            // Only 0x32 is mapped to 0x02 and all others become 0x00, so the two EEPROM bytes sent
            // are codes, not raw I2C addresses.
            switch (secondaryEepromAddress)
            {
                case 0x32:
                    secondaryEepromAddress = 0x02;
                    break;
                default:
                    secondaryEepromAddress = 0x00;
                    break;
            }


            // The payload order is boot code, secondary code, then the DAC address, which is
            // passed through without mapping.
            byte[] I2CAddresses = { bootEepromAddress, secondaryEepromAddress, dacAddress };

            // The response is ignored, so a rejected configuration is not reported to the caller.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), I2CAddresses);

            Logger.Instance.Log(ClassName, "SetEEPROMI2CAddresses", "Performed aSet EEPROM I2C Addresses  command");

            Logger.Instance.Log(ClassName, "SetEEPROMI2CAddresses", "EXIT");

        }


        #endregion

    }
}
