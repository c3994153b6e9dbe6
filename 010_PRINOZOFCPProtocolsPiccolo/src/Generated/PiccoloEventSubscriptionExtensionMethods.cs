using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Each method maps one event-code enum to its subscription group and turns the chosen codes
    /// into a bitmap. An empty code list means every code in that group.
    /// </summary>
    public static class PiccoloEventSubscriptionExtensionMethods
    {
        #region SubscribeToAfsGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToAfsGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params AFSGroupEventCode[] eventCodes)
        {
            // With no event codes passed, the mask covers every value of the enum rather than
            // none.
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.AFS, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToAudioGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToAudioGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params AudioGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.Audio, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToDebugGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToDebugGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params DebugGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.Debug, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToDeviceGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToDeviceGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params DeviceGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.Device, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToDfuGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToDfuGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params DFUGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.DFU, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToEmergencyManagementGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToEmergencyManagementGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params EmergencyManagementGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.EmergencyManagement, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToEnsGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToEnsGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params ENSGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.ENS, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToImuGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToImuGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params IMUGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.IMU, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToLpiGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToLpiGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params LPIGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.LPI, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToMultimodalGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToMultimodalGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params MultimodalGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.Multimodal, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToNfmiGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToNfmiGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params NFMIGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.NFMI, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToRfGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToRfGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params RFGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.RF, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToReceiverGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToReceiverGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params RICGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.RIC, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToSmartRemindersGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToSmartRemindersGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params SmartRemindersGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.SmartReminders, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToSystemGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToSystemGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params SystemGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.System, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToUserInterfaceGroupEventsAsync

        /// <summary>
        /// Subscribes to the given event notifications
        /// </summary>
        public static Task SubscribeToUserInterfaceGroupEventsAsync(this IEnsSubscribeV1Command command, bool subscribe, params UIGroupEventCode[] eventCodes)
        {
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.UI, GetBitmapMaskByEventCodes(eventCodes));
        }
        #endregion
        #region SubscribeToAllEventNotificationsAsync

        /// <summary>
        /// Uses the All group with a one-byte zero mask; the group selects everything, so no event
        /// bits are needed.
        /// </summary>
        public static Task SubscribeToAllEventNotificationsAsync(this IEnsSubscribeV1Command command, bool subscribe)
        {
            // No event codes will be set so a bitmap of zeros will be set
            return command.SubscribeAsync(subscribe, SubscribeEventGroupIds.All, new byte[] { 0 });
        }
        #endregion
        #region GetBitmapMaskByEventCodes

        /// <summary>
        /// Gets the bitmap needed to perform an event subscription
        /// </summary>
        public static IReadOnlyList<byte> GetBitmapMaskByEventCodes<T>(T[] eventCodes) where T : Enum
        {
            // If no array is passed or the array is empty, include all enum values
            if (eventCodes == null || !eventCodes.Any())
                eventCodes = EnumUtils.GetValues<T>().ToArray();

            // Initialize the bitmap
            var bitmap = new List<byte>();

            // For each event code, set its corresponding place in the bitmap
            foreach (var eventCode in eventCodes)
            {
                // Unboxing to byte works only for enums whose underlying type is byte; any other
                // underlying type throws InvalidCastException here.
                var subscriptionBitValue = (byte)(object)eventCode;

                // The 0 index never sets any bits
                if (subscriptionBitValue == 0)
                    continue;

                // Calculate the place in the bitmap
                var byteIndex = subscriptionBitValue / 8;

                // Expand the bitmap to accommodate the index
                while (byteIndex >= bitmap.Count) bitmap.Add(0);

                // Set the single bit at the bit address
                bitmap[byteIndex] |= (byte)(1 << (subscriptionBitValue % 8));
            }

            // Bits are numbered from the least significant bit of each byte, the reverse of the
            // capability numbering. Codes 3 and 10 give [0x08, 0x04]. The list is only as long as
            // the highest code needs, duplicates leave it unchanged, and a list holding only code
            // 0 gives an empty bitmap.
            return bitmap;
        }
        #endregion
    }
}
