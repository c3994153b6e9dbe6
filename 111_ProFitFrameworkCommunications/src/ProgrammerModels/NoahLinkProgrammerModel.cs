/*
 * Extends the wired programmer model to pass NoahLink connection events on as programmer messages.
 * When the connection changes, handlers are detached from the old NoahLink connection. The base
 * class then stores the new connection, and handlers are attached if it is a NoahLink connection.
 * System-error and channel-error events pass their own text through. Power-off and battery-low
 * events are replaced with translated strings.
 */
using System.Text;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.NoahLinkWired;

namespace ProFit.Framework.Communications.ProgrammerModels
{
    public class NoahLinkProgrammerModel : WiredProgrammerModel
    {
        public NoahLinkProgrammerModel(IActiveProgrammer activeProgrammer, IDeviceModelFactory deviceModelFactory, IProFitConnectionFactory proFitConnectionFactory)
            : base(activeProgrammer, deviceModelFactory, proFitConnectionFactory)
        {
        }

        private void NoahLinkOnSystemErrorEvent(object sender, NoahLinkSystemErrorEventArgs e)
        {
            FireProgrammerMessageEvent(e.Message);
        }

        /// <summary>
        /// Maps each known power-off reason to its own translated text.
        /// </summary>
        private void NoahLinkOnPowerOffEvent(object sender, NoahLinkPowerOffEventArgs e)
        {
            var message = string.Empty;
            switch (e.Reason)
            {
                case PowerOffReason.PowerKeyPressed:
                    message = UITranslator.GetString(ProFitStringKeys.COM_WirelessSystemPowerOffPowerKeyPressed);
                    break;
                case PowerOffReason.IdleTimeElapsed:
                    message = UITranslator.GetString(ProFitStringKeys.COM_WirelessSystemPowerOffIdleTimeElapsed);
                    break;
                case PowerOffReason.AttachedToProgrammer:
                    message = UITranslator.GetString(ProFitStringKeys.COM_WirelessSystemPowerOffInsertedInCharger);
                    break;
                case PowerOffReason.SystemPowerOffCalled:
                    message = UITranslator.GetString(ProFitStringKeys.COM_WirelessSystemPowerOffSystemPowerOffCalled);
                    break;
                // Any reason not listed above, including values added later to PowerOffReason,
                // gets the generic unknown-reason text.
                default:
                    message = UITranslator.GetString(ProFitStringKeys.COM_WirelessSystemPowerOffUnknown);
                    break;
            }
            FireProgrammerMessageEvent(message);
        }

        private void NoahLinkOnChannelErrorEvent(object sender, NoahLinkChannelErrorEventArgs e)
        {
            FireProgrammerMessageEvent(e.Message);
        }

        /// <summary>
        /// The event arguments are not used, and the same translated low-battery text is always
        /// sent.
        /// </summary>
        private void NoahLinkOnBatteryLowEvent(object sender, BatteryLowEventArgs e)
        {
            FireProgrammerMessageEvent(UITranslator.GetString(ProFitStringKeys.COM_WirelessSystemBatteryLow));
        }

        public override void SetProgrammerConnection(IProgrammerConnection programmerConnection)
        {
            // Captured before the base call replaces ProgrammerConnection, so the old connection's
            // handlers can still be reached.
            var oldProgrammerConnection = ProgrammerConnection;

            if (programmerConnection != oldProgrammerConnection)
            {
                // A connection that is not a NoahLink connection never had these handlers
                // attached, so nothing is detached from it.
                if (oldProgrammerConnection is INoahLinkProgrammerConnection noahLinkProgrammerConnection)
                {
                    noahLinkProgrammerConnection.BatteryLowEvent -= NoahLinkOnBatteryLowEvent;
                    noahLinkProgrammerConnection.ChannelErrorEvent -= NoahLinkOnChannelErrorEvent;
                    noahLinkProgrammerConnection.PowerOffEvent -= NoahLinkOnPowerOffEvent;
                    noahLinkProgrammerConnection.SystemErrorEvent -= NoahLinkOnSystemErrorEvent;
                }
            }

            // Runs between detaching and attaching, so afterwards ProgrammerConnection holds the
            // new connection.
            base.SetProgrammerConnection(programmerConnection);

            // Subscribes to the connection the base class now holds, so only a NoahLink connection
            // feeds FireProgrammerMessageEvent.
            if (ProgrammerConnection is INoahLinkProgrammerConnection)
            {
                var newProgrammerConnection = (INoahLinkProgrammerConnection)ProgrammerConnection;

                newProgrammerConnection.BatteryLowEvent += NoahLinkOnBatteryLowEvent;
                newProgrammerConnection.ChannelErrorEvent += NoahLinkOnChannelErrorEvent;
                newProgrammerConnection.PowerOffEvent += NoahLinkOnPowerOffEvent;
                newProgrammerConnection.SystemErrorEvent += NoahLinkOnSystemErrorEvent;
            }
        }
    }
}
