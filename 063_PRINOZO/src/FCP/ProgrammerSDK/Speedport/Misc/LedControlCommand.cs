using System;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Enums;

using Logger = PRINOZO.FCP.ProgrammerSDK.Speedport.Logging.Logger;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    /// Wraps command 0x23, which sets the blue and amber status LEDs on the programmer.
    /// </summary>
    internal class LEDControlCommand
    {
        /// <summary>
        /// The name of this class
        /// </summary>
        private const string myClassName = "LEDControlCommand";

        #region Enumerations
        /// <summary>
        /// Constants used in the LED Control command
        /// </summary>
        private enum Constants
        {
            /// <summary>
            /// Command ID for the LED control command
            /// </summary>
            CommandID = 0x23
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
        /// Creates a new instance of LedControlCommand
        /// </summary>
        public LEDControlCommand()
        {
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Public Interface to the PerformLEDAction command signature.
        /// </summary>
        /// <param name="programmer">POC USB Programmer</param>
        /// <param name="side">LED side indicating which LED should be updated</param>
        /// <param name="action">Action to perform on the LED</param>
        public void PerformLEDAction(Interop.USBProgrammer programmer, LEDSide side, LEDAction action)
        {
            byte[] commandPayLoad;

            // The payload is built before the ENTER log entry, so an exception here happens before
            // any logging.
            commandPayLoad = LEDControlCommand.TranslateSizeAndAction(side, action);

            Logger.Instance.Log(ClassName, "PerformLEDAction", "ENTER");
            // Only the login handle and the three-byte LED payload are sent. The response is
            // ignored.
            CommandRequestInfo.PerformCommand(programmer, (ushort)Constants.CommandID, programmer.GetLoginHandle(), commandPayLoad);
            Logger.Instance.Log(ClassName, "PerformLEDAction", "Performed a LED control action command");
            Logger.Instance.Log(ClassName, "PerformLEDAction", "EXIT");
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Takes the LED and the Action to be perfomed on the LED for data
        /// </summary>
        /// <param name="side">LED side</param>
        /// <param name="action">Action to perform</param>
        /// <returns>USB Command Data to send</returns>
        private static byte[] TranslateSizeAndAction(LEDSide side, LEDAction action)
        {
            //Byte 1 holds the blue LED action, byte 2 the amber LED action
            byte[] commandPayLoad = new byte[3];

            // Byte 0 is always zero. Byte 1 is for blue and byte 2 for amber. The codes are 0x02
            // for on, 0x03 for fast blink and 0x04 for slow blink, and zero is left for any other
            // action. For example, Blue with BlinkSlow gives {0x00, 0x04, 0x00}.
            switch (side)
            {
                case LEDSide.Amber:
                    switch (action)
                    {
                        case LEDAction.AlwaysOn:
                            commandPayLoad[2] = 0x02;
                            break;
                        case LEDAction.BlinkFast:
                            commandPayLoad[2] = 0x03;
                            break;
                        case LEDAction.BlinkSlow:
                            commandPayLoad[2] = 0x04;
                            break;
                        default:
                            break;
                    }
                    break;
                case LEDSide.Blue:
                    switch (action)
                    {
                        case LEDAction.AlwaysOn:
                            commandPayLoad[1] = 0x02;
                            break;
                        case LEDAction.BlinkFast:
                            commandPayLoad[1] = 0x03;
                            break;
                        case LEDAction.BlinkSlow:
                            commandPayLoad[1] = 0x04;
                            break;
                        default:
                            break;
                    }
                    break;
                // Both writes the same code into both LED bytes.
                case LEDSide.Both:
                    switch (action)
                    {
                        case LEDAction.AlwaysOn:
                            commandPayLoad[1] = 0x02;
                            commandPayLoad[2] = 0x02;
                            break;
                        case LEDAction.BlinkFast:
                            commandPayLoad[1] = 0x03;
                            commandPayLoad[2] = 0x03;
                            break;
                        case LEDAction.BlinkSlow:
                            commandPayLoad[1] = 0x04;
                            commandPayLoad[2] = 0x04;
                            break;
                        default:
                            break;
                    }
                    break;
                // A side that is not listed sends all zeros, the same payload as an unlisted
                // action.
                default:
                    break;
            }
            return commandPayLoad;
        }
        #endregion
    }
}
