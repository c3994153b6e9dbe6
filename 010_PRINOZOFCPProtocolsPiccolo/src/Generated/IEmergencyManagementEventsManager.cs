/*
 * Groups the eleven emergency-management event managers so callers can subscribe or unsubscribe in
 * bulk. Each bool of SubscribeManyAsync and UnsubscribeManyAsync matches one manager property by
 * name and defaults to false. The All methods cover every manager, and none of the four methods
 * takes a cancellation token.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementEventsManager
    {
        /// <summary>
        /// Flags come in own and partner pairs for the fall, manual, cancel and fall-plus alerts.
        /// Keep the same order in UnsubscribeManyAsync, because callers may pass the flags
        /// positionally.
        /// </summary>
        Task SubscribeManyAsync( bool statusChanged = false, bool controlsChanged = false, bool fallAlert = false, bool partnerFallAlert = false, bool manualAlert = false, bool partnerManualAlert = false, bool cancelAlert = false, bool partnerCancelAlert = false, bool wakeupAlert = false, bool fallPlusAlert = false, bool partnerFallPlusAlert = false );
        Task SubscribeAllAsync();
        Task UnsubscribeManyAsync( bool statusChanged = false, bool controlsChanged = false, bool fallAlert = false, bool partnerFallAlert = false, bool manualAlert = false, bool partnerManualAlert = false, bool cancelAlert = false, bool partnerCancelAlert = false, bool wakeupAlert = false, bool fallPlusAlert = false, bool partnerFallPlusAlert = false );
        Task UnsubscribeAllAsync();

        IEmergencyManagementStatusChangedEventManager StatusChanged { get; }
        IEmergencyManagementControlsChangedEventManager ControlsChanged { get; }
        /// <summary>
        /// Only the own-device fall and fall-plus notifications carry axis values; the partner
        /// variants expose raw bytes only.
        /// </summary>
        IEmergencyManagementFallAlertEventManager FallAlert { get; }
        IEmergencyManagementPartnerFallAlertEventManager PartnerFallAlert { get; }
        IEmergencyManagementManualAlertEventManager ManualAlert { get; }
        IEmergencyManagementPartnerManualAlertEventManager PartnerManualAlert { get; }
        IEmergencyManagementCancelAlertEventManager CancelAlert { get; }
        IEmergencyManagementPartnerCancelAlertEventManager PartnerCancelAlert { get; }
        IEmergencyManagementWakeupAlertEventManager WakeupAlert { get; }
        IEmergencyManagementFallPlusAlertEventManager FallPlusAlert { get; }
        IEmergencyManagementPartnerFallPlusAlertEventManager PartnerFallPlusAlert { get; }
    }
}
