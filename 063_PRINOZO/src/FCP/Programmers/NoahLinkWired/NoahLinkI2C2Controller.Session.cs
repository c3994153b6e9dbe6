using System;
using HI_I2C2Lib;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// Session handling of the controller: driver timeout, event subscriptions and log-out.
    /// </summary>
    public partial class NoahLinkI2C2Controller
    {
        /// <summary>
        /// Logs out of the driver session; a controller that is not logged in does nothing.
        /// </summary>
        /// <returns>Returns true when no session is left open.</returns>
        public bool LogOut()
        {
            if (!LoggedIn())
            {
                return true;
            }

            try
            {
                I2C2Handle.UserEvent -= UserEvent;
                I2C2Handle.BatteryStatus -= BatteryStatus;
                I2C2Handle.ChannelError -= ChannelError;
                I2C2Handle.PowerOff -= PowerOff;
                I2C2Handle.SysError -= SysError;

                WriteToLog("  ZENROVIO: Logout - Handle -> " + LoginHandle);
                I2C2Handle.Logout(LoginHandle);
            }
            catch (Exception ex)
            {
                var error = LogAnyHimsaError(ex, "Logout Failure");
                throw new ProgrammerException("NoahLinkI2C2Controller:Logout error." + error, ex);
            }
            finally
            {
                LoginHandle = (byte)NOAHlinkLoginHandle.Invalid;
            }

            return true;
        }

        private void SetNOAHlinkTimeout(int milliseconds)
        {
            I2C2Handle.SetTimeout(LoginHandle, milliseconds);
        }

        /// <summary>
        /// I2C results arrive as user events carrying the side's event id and the result code.
        /// </summary>
        private void SubscribeForUserEvents()
        {
            I2C2Handle.UserEvent += UserEvent;
        }

        private void SubscribeForNOAHLinkEvents()
        {
            I2C2Handle.BatteryStatus += BatteryStatus;
            I2C2Handle.ChannelError += ChannelError;
            I2C2Handle.PowerOff += PowerOff;
            I2C2Handle.SysError += SysError;
        }
    }
}
