using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    /// <summary>
    /// Stand-in for the first NOAHlink Wireless programmer connection, which the NOAHlink Wireless 2
    /// programmer opens in its legacy (Nibelung 1) mode. That connection's work stands on the first
    /// NOAHlink Wireless SDK, whose namespaces carry a hearing-aid manufacturer's name and which is not
    /// part of this build: no first-generation programmer can be reached, so opening one reports that
    /// the programmer does not answer. No instance is ever made, so the class stays abstract.
    /// </summary>
    public abstract class NoahlinkWirelessProgrammerConnection : BleProgrammerConnection
    {
        public static Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo transceiverInfo, ICategorizedLogger logger)
        {
            logger?.Warn($"No first NOAHlink Wireless (Nibelung 1) programmer can be opened at {transceiverInfo?.Port}.");
            return Task.FromException<IBleProgrammerConnection>(new ProgrammerNotRespondingException(
                "The first NOAHlink Wireless (Nibelung 1) programmer connection is not available in this build."));
        }
    }
}
