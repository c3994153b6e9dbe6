/*
 * Lists the Bluetooth LE transceivers currently connected and builds a programmer connection from
 * one listed BleTransceiverInfo. BleTransceiverType numbers each transceiver kind, with Unknown as
 * zero.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE
{
    public interface IBleTransceiverFactory
    {
        Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(CancellationToken cancellationToken = default);

        Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo info);
    }

    /// <summary>
    /// Every value is explicit, so a new kind needs an unused number rather than a renumbering of
    /// existing ones.
    /// </summary>
    public enum BleTransceiverType
    {
        Unknown = 0,
        TruLink = 1,
        NoahLinkWireless = 2,
        Nordic = 3,
        Bluegiga = 4,
        NoahlinkWireless2 = 5,
        ZenvaTec = 6,
        WindowsBluetooth = 7,

        // The HCI transceiver the wireless reconnection (111) names.
        Bthci = 8,
    }
}
