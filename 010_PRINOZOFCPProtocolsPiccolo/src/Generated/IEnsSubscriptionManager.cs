/*
 * The entry point to event subscriptions: one manager property per event group, plus a raw
 * SubscribeAsync that takes the same flag, group id and bitmap as the subscribe command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsSubscriptionManager
    {
        IAfsEventsManager Afs { get; }

        IAudioEventsManager Audio { get; }

        IDebugEventsManager Debug { get; }

        IDeviceEventsManager Device { get; }

        IDfuEventsManager Dfu { get; }

        IEmergencyManagementEventsManager EmergencyManagement { get; }

        IEnsEventsManager Ens { get; }

        IImuEventsManager Imu { get; }

        ILpiEventsManager Lpi { get; }

        IMultimodalEventsManager Multimodal { get; }

        INfmiEventsManager Nfmi { get; }

        IRfEventsManager Rf { get; }

        IReceiverEventsManager Receiver { get; }

        ISmartRemindersEventsManager SmartReminders { get; }

        ISystemEventsManager System { get; }

        IUserInterfaceEventsManager UserInterface { get; }

        /// <summary>
        /// Its signature matches IEnsSubscribeV1Command.SubscribeAsync, so a hand-built bitmap can
        /// be sent without going through a group manager.
        /// </summary>
        Task SubscribeAsync(bool subscribe, SubscribeEventGroupIds groupId, IReadOnlyList<byte> bitmap);
    }
}
