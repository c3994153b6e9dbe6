using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EventNotificationService
{
    /// <summary>Extension methods for the <see cref="ISubscribeToEventNotificationsCommand" /></summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
    public static class ISubscribeToEventNotificationsCommandExtensions
    {
        /// <summary>
        /// Subscribe/unsubscribe to Device Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToDeviceGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params DeviceEventCode[] eventCodes)
        {
            // Every group wrapper below follows this shape: only the group id and the enum type of
            // the codes change, and the mask is built the same way.
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.Device, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to AFS Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToAfsGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params AfsEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.AFS, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Log Parameter Interface Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToLpiGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params LpiEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.LPI, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Multimodal Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToMultimodalGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params MultimodalGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.Multimodal, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to System Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToSystemGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params SystemEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.System, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Audio Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToAudioGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params AudioGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.Audio, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to UserInterface Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToUserInterfaceGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params UserInterfaceGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.UserInterface, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Radio Frequency Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToRfGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params RfGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.RF, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Near Field Magnetic Induction Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToNfmiGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params NfmiGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.NFMI, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to IMU Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToImuGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params ImuGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.IMU, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Receiver Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToReceiverGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params ReceiverGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.Receiver, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Emergency Management Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToEmergencyManagementGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params EmergencyManagementGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.EmergencyManagement, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to External Near-field Streaming Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToEnsGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params EnsGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.ENS, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to Dfu Group event notifications.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        /// <param name="eventCodes">Optional set of event codes to turn on. If this parameter is empty then all event codes will be turned on.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToDfuGroupEventsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe, params DfuGroupEventCode[] eventCodes)
        {
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.DFU, GetBitmapMaskByEventCodes(eventCodes));
        }

        /// <summary>
        /// Subscribe/unsubscribe to all event notification groups.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subscribe">Flag indicating the desired subscribe state.</param>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static Task SubscribeToAllEventNotificationsAsync(this ISubscribeToEventNotificationsCommand command, bool subscribe)
        {
            // The all-groups id is sent with a zero mask, so no per-code bits are picked here; the
            // group id alone selects everything.
            return command.SubscribeToEventNotificationsAsync(subscribe, PiccoloEventGroupId.AllEventsAllGroups, 0);
        }

        /// <summary>
        /// Get bitmap mask uint value by event code.
        /// </summary>
        /// <typeparam name="T">Event code type.</typeparam>
        /// <param name="eventCodes">The event codes.</param>
        /// <returns>Uint bitmap mask.</returns>
        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EventNotification.SubscribeV1 instead.")]
        public static uint GetBitmapMaskByEventCodes<T>(T[] eventCodes) where T : Enum
        {
            // Passing no codes, or null, means every value of the enum, so an empty call
            // subscribes to the whole group rather than to nothing.
            if ((eventCodes == null) || (!eventCodes.Any()))
            {
                // The enum values are taken as the codes to mask when none are given.
                eventCodes = EnumUtils.GetValues<T>().ToArray();
            }

            uint bitmapMask = 0;

            // Duplicate codes set the same bit again, so they do not change the mask.
            foreach (T eventCode in eventCodes)
            {
                // The enum value is cast to byte through object, so each code type must be
                // byte-backed; any other underlying type makes this cast throw.
                var eventCodeIsNotZero = (byte)(object)eventCode != 0;
                // Code zero never sets a bit, so it is skipped even when it is passed in or comes
                // from the enum values.
                if (eventCodeIsNotZero)
                {
                    // Each code sets the bit at its own value; for example codes 1 and 3 give
                    // 0b1010, which is 10. The shift uses only the low five bits of the code, so
                    // 32 lands on bit 0 again and 33 on bit 1.
                    bitmapMask |= (uint)1 << (byte)(object)eventCode;
                }
            }

            return bitmapMask;
        }
    }
}
