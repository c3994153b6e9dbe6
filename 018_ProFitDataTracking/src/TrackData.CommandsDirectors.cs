/*
 * Records command and director events by handing Track a feature constant and zero or more key and
 * value pairs. Counts, levels and flags use the invariant culture and enums their names, so the
 * recorded text never depends on the user's locale.
 */
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Components;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the application's commands and directors (042 Commands/, Directors/) record: toolbar, toast and
    /// menu launches, reset to factory, graph view changes, battery checks before a firmware update and the real ear
    /// and lock code dialogs, each under the feature and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void ToolbarItemClicked(string item)
        {
            // Free-text values such as the toolbar item or toast action are passed through
            // unchanged.
            Track(DataTrackingConstants.FEATURE__TOOLBAR_ITEM_CLICKED, (DataTrackingConstants.KEY__TOOLBAR_ITEM_CLICKED, item));
        }

        public static void ToastActionTaken(string action)
        {
            Track(DataTrackingConstants.FEATURE__TOAST_ACTION_TAKEN, (DataTrackingConstants.KEY__TOAST_ACTION, action));
        }

        /// <summary>
        /// The three toast counts share FEATURE__TOAST and differ only in key; a count of 3 is
        /// recorded as "3".
        /// </summary>
        public static void TrackToastDiscoveredDevices(int count)
        {
            Track(DataTrackingConstants.FEATURE__TOAST, (DataTrackingConstants.KEY__TOAST_DISCOVERED_DEVICES, count.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackToastDiscoveredLegacyDevices(int count)
        {
            Track(DataTrackingConstants.FEATURE__TOAST, (DataTrackingConstants.KEY__TOAST_DISCOVERED_LEGACY_DEVICES, count.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackToastDisplayedProgrammerCount(int count)
        {
            Track(DataTrackingConstants.FEATURE__TOAST, (DataTrackingConstants.KEY__TOAST_DISPLAYED_PROGRAMMERS, count.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Source and side of a reset to factory are two separate events under one feature, not one
        /// event with two keys.
        /// </summary>
        public static void ResetToFactorySource(string source)
        {
            Track(DataTrackingConstants.FEATURE__RESET_TO_FACTORY, (DataTrackingConstants.KEY__RESET_TO_FACTORY_SOURCE, source));
        }

        public static void ResetToFactorySide(FittingSide side)
        {
            // The fitting side is recorded by its enum name.
            Track(DataTrackingConstants.FEATURE__RESET_TO_FACTORY, (DataTrackingConstants.KEY__RESET_TO_FACTORY_SIDE, side.ToString()));
        }

        public static void GraphViewChanged(string graphView)
        {
            Track(DataTrackingConstants.FEATURE__GRAPH_VIEW_CHANGED, (DataTrackingConstants.KEY__GRAPH_VIEW_CHANGED, graphView));
        }

        /// <summary>
        /// Low battery for rechargeables goes under the toast feature, not the firmware update
        /// features.
        /// </summary>
        public static void TrackLowBatteryForRechargeables(bool lowBattery)
        {
            Track(DataTrackingConstants.FEATURE__TOAST,
                (DataTrackingConstants.KEY__RECHARGEABLE_BATTERY_LOW_AT_FITTING_START, lowBattery.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// One event holds both side and level, so a side at 45 is recorded with its name and "45"
        /// together.
        /// </summary>
        public static void TrackBatteryLevelAtDfuFittingStart(Side side, int batteryLevel)
        {
            Track(DataTrackingConstants.FEATURE__FFU_LAUNCHED,
                (DataTrackingConstants.KEY__DFU_LAUNCH_SIDE, side.ToString()),
                (DataTrackingConstants.KEY__DFU_LAUNCH_BATTERY_LEVEL, batteryLevel.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The blocked event adds the style's name to side and level, under its own
        /// FEATURE__FFU_BLOCKED feature.
        /// </summary>
        public static void TrackDfuBlockedDueToBatteryLevel(Side side, Style style, int batteryLevel)
        {
            Track(DataTrackingConstants.FEATURE__FFU_BLOCKED,
                (DataTrackingConstants.KEY__DFU_LAUNCH_SIDE, side.ToString()),
                (DataTrackingConstants.KEY__DFU_LAUNCH_STYLEID, style.ToString()),
                (DataTrackingConstants.KEY__DFU_LAUNCH_BATTERY_LEVEL, batteryLevel.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Location and form type are recorded together in one event.
        /// </summary>
        public static void TrackOnlineOrderFormLaunched(string location, string formType)
        {
            Track(DataTrackingConstants.FEATURE__ONLINE_ORDER_FORM,
                (DataTrackingConstants.KEY__ONLINE_ORDER_FORM_LOCATION, location),
                (DataTrackingConstants.KEY__ONLINE_ORDER_FORM_TYPE, formType));
        }

        /// <summary>
        /// This and the launch and dialog events below record only the feature, with no key and
        /// value pairs.
        /// </summary>
        public static void AudiologyOnDemandLaunched()
        {
            Track(DataTrackingConstants.FEATURE__AUDIOLOGY_ON_DEMAND_LAUNCHED);
        }

        public static void GenAIProFitAssistantLaunched()
        {
            Track(DataTrackingConstants.FEATURE__GEN_AI_PRO_FIT_ASSISTANT_LAUNCHED);
        }

        public static void LatestNewsLaunched()
        {
            Track(DataTrackingConstants.FEATURE__LATESTNEWS_LAUNCHED);
        }

        public static void ResourcesLaunched()
        {
            Track(DataTrackingConstants.FEATURE__RESOURCES_LAUNCHED);
        }

        public static void TeleHearPortalLaunched()
        {
            Track(DataTrackingConstants.FEATURE__TELEHEAR_PORTAL_LAUNCHED);
        }

        public static void TrackAutoRealEarClearDataOkClicked()
        {
            Track(DataTrackingConstants.FEATURE__AUTOREM_CLEAR_OK_CLICKED);
        }

        public static void TrackHearingAidLockCodeDialogDisplayed()
        {
            Track(DataTrackingConstants.FEATURE__HEARING_AID_LOCK_CODE_DISPLAYED);
        }
    }
}
