/*
 * Declares the RF event surface in the same shape as the receiver one: a top-level manager with
 * bulk subscribe and unsubscribe calls over eight events, one sub-manager per event, and the
 * notification types those events carry. Each sub-manager exposes its RFGroupEventCode and typed
 * .NET events. Every notification exposes GetBytes, and some add decoded fields on top of the raw
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IRfEventsManager
    {
        /// <summary>
        /// The eight optional flags follow the order of the eight sub-manager properties below and
        /// all default to false; named arguments keep a call readable, for example
        /// SubscribeManyAsync(auracastSourceFound: true, auracastStatusChanged: true).
        /// </summary>
        Task SubscribeManyAsync(Boolean statusChanged = false, Boolean controlsChanged = false, Boolean ancsPing = false, Boolean testResult = false, Boolean blePairedDeviceListChanged = false, Boolean broadcastDeviceListChanged = false, Boolean auracastSourceFound = false, Boolean auracastStatusChanged = false);
        Task SubscribeAllAsync();

        /// <summary>
        /// Takes the same eight flags in the same order as SubscribeManyAsync, so a caller can
        /// mirror a subscribe call with identical arguments.
        /// </summary>
        Task UnsubscribeManyAsync(Boolean statusChanged = false, Boolean controlsChanged = false, Boolean ancsPing = false, Boolean testResult = false, Boolean blePairedDeviceListChanged = false, Boolean broadcastDeviceListChanged = false, Boolean auracastSourceFound = false, Boolean auracastStatusChanged = false);
        Task UnsubscribeAllAsync();

        IRfStatusChangedEventManager StatusChanged { get; }
        IRfControlsChangedEventManager ControlsChanged { get; }
        IRfAncsPingEventManager AncsPing { get; }
        IRfTestResultEventManager TestResult { get; }
        IRfBlePairedDeviceListChangedEventManager BlePairedDeviceListChanged { get; }
        IRfBroadcastDeviceListChangedEventManager BroadcastDeviceListChanged { get; }
        IRfAuracastSourceFoundEventManager AuracastSourceFound { get; }
        IRfAuracastStatusChangedEventManager AuracastStatusChanged { get; }
    }

    /// <summary>
    /// Unlike the other RF sub-managers, this one exposes two events, one for each notification
    /// layout, V1 and V1a.
    /// </summary>
    public interface IRfControlsChangedEventManager : IEnsEventManager
    {
        RFGroupEventCode EventCode { get; }

        event EventHandler<IRfControlsChangedV1Notification> ControlsChangedReceived;

        event EventHandler<IRfControlsChangedV1aNotification> ControlsChangedV1aReceived;
    }

    public interface IRfControlsChangedV1Notification
    {
        Boolean InhibitWireless { get; }
        Boolean InhibitScatternet { get; }
        Boolean ForceReset { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    /// <summary>
    /// Carries the three V1 flags plus InhibitLeAudioBroadcast, so a handler of
    /// ControlsChangedV1aReceived sees one more flag than a handler of ControlsChangedReceived.
    /// </summary>
    public interface IRfControlsChangedV1aNotification
    {
        Boolean InhibitWireless { get; }
        Boolean InhibitScatternet { get; }
        Boolean InhibitLeAudioBroadcast { get; }
        Boolean ForceReset { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfAuracastSourceFoundEventManager : IEnsEventManager
    {
        RFGroupEventCode EventCode { get; }

        event EventHandler<IRfAuracastSourceFoundV1Notification> AuracastSourceFoundReceived;
    }

    /// <summary>
    /// Sid, AddressType, Address and BroadcastId have the same types as the first four parameters
    /// of CreateAuracastSyncAsync in the RF command set, in that order.
    /// </summary>
    public interface IRfAuracastSourceFoundV1Notification
    {
        AuracastAddressTypes AddressType { get; }
        IReadOnlyList<Byte> Address { get; }
        IReadOnlyList<Byte> BroadcastId { get; }
        Boolean IsEncrypted { get; }
        Boolean HasStandardQuality { get; }
        Boolean HasHighQuality { get; }
        Boolean IsSupported { get; }
        Byte Sid { get; }
        /// <summary>
        /// Rssi is a signed byte, so negative readings are representable, unlike the unsigned Sid.
        /// </summary>
        SByte Rssi { get; }
        String Name { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfAuracastStatusChangedEventManager : IEnsEventManager
    {
        RFGroupEventCode EventCode { get; }

        event EventHandler<IRfAuracastStatusChangedV1Notification> AuracastStatusChangedReceived;
    }

    /// <summary>
    /// Has the same two properties as IRfGetAuracastStatusV1Response, so a pushed status and a
    /// polled one can be read through matching fields.
    /// </summary>
    public interface IRfAuracastStatusChangedV1Notification
    {
        AuracastStatuses Status { get; }
        String BroadcastLanguage { get; }

        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfBlePairedDeviceListChangedEventManager : IEnsEventManager
    {
        RFGroupEventCode EventCode { get; }

        event EventHandler<IRfBlePairedDeviceListChangedV1Notification> BlePairedDeviceListChangedReceived;
    }

    /// <summary>
    /// Exposes no decoded fields, so any content has to be read from GetBytes; the same holds for
    /// the broadcast-list and ANCS ping notifications below.
    /// </summary>
    public interface IRfBlePairedDeviceListChangedV1Notification
    {
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfBroadcastDeviceListChangedEventManager : IEnsEventManager
    {
        RFGroupEventCode EventCode { get; }

        event EventHandler<IRfBroadcastDeviceListChangedV1Notification> BroadcastDeviceListChangedReceived;
    }

    public interface IRfBroadcastDeviceListChangedV1Notification
    {
        IReadOnlyList<Byte> GetBytes();
    }

    public interface IRfAncsPingEventManager : IEnsEventManager
    {
        RFGroupEventCode EventCode { get; }

        event EventHandler<IRfAncsPingV1Notification> AncsPingReceived;
    }

    public interface IRfAncsPingV1Notification
    {
        IReadOnlyList<Byte> GetBytes();
    }
}
