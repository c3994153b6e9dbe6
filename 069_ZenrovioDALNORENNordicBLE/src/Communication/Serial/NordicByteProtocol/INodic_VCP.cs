/*
 * Defines the command protocol spoken with the dongle over the serial link. A command pairs a
 * header with its payload bytes in Store. The header names a one-byte NordicCommand and carries a
 * flag byte built from HeaderFlags bits and a payload length. INordicByteLayerComms sends commands
 * and awaits replies, or starts a keyed transaction whose responses arrive through a callback.
 * Separate reporters fan out disconnects, discovery results and GATT notifications. Transaction
 * keys are ints, the same key type as AsyncResponseProducer.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Threading;
using System.Threading.Tasks;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.Discovery;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    // Command/Response definitions (one byte commands)
    public enum NordicCommand : byte // this typedef is important as a key when using Dictionary<,> solutions
    {
        /// <summary>
        /// Codes run without gaps from 0x00 to 0x3F, one byte each, so a received byte above 0x3F
        /// casts to an unnamed command.
        /// </summary>
        cmd_reset                                      = 0x00,
        cmd_get_serial                                 = 0x01,
        cmd_set_serial                                 = 0x02,
        cmd_get_fw_version                             = 0x03,
        cmd_get_bl_version                             = 0x04,
        cmd_peripheral_scan_async                      = 0x05,
        cmd_cancel_peripheral_scan_async               = 0x06,
        cmd_get_mac_address                            = 0x07,
        cmd_set_mac_address                            = 0x08,
        cmd_get_security_params                        = 0x09,
        cmd_set_security_params                        = 0x0A,
        cmd_open_peripheral                            = 0x0B,
        cmd_close_peripheral                           = 0x0C,
        cmd_get_all_connection_statuses                = 0x0D,
        cmd_get_conn_status                            = 0x0E,
        cmd_get_conn_rssi                              = 0x0F,
        cmd_exchange_mtu                               = 0x10,
        cmd_get_exchanged_mtu                          = 0x11,
        cmd_set_conn_datalen_params                    = 0x12,
        cmd_set_prefered_phy                           = 0x13,
        cmd_update_connection_settings                 = 0x14,
        cmd_secure_connection                          = 0x15,
        cmd_delete_peer_secret_by_address              = 0x16,
        cmd_clear_all_stored_keys                      = 0x17,
        cmd_get_ltk_ediv_rand_csrk_irk_rpa_by_address   = 0x18,
        cmd_get_all_ltk_ediv_rand_csrk_irk_rpa_addresses = 0x19,

        cmd_enumerate_services                         = 0x1A,
        cmd_find_service_by_uuid                       = 0x1B,
        cmd_discover_all_characteristics_of_service    = 0x1C,
        cmd_discover_characteristic_by_uuid            = 0x1D,
        cmd_discover_all_characteristic_descriptors    = 0x1E,
        cmd_find_attribute_by_type                     = 0x1F,

        cmd_gatt_write                                 = 0x20,
        cmd_gatt_write_simple                          = 0x21,
        cmd_gatt_read                                  = 0x22,
        cmd_gatt_read_long                             = 0x23,
        cmd_gatt_read_uuid                             = 0x24,

        cmd_get_log_async                              = 0x25,
        cmd_cancel_log_reading_async                   = 0x26,

        cmd_img_mgmt                                   = 0x27,
        cmd_img_mgmt_confirm_hash                      = 0x28,
        cmd_img_mgmt_get_current_hash                  = 0x29,

        cmd_notify_rx                                  = 0x2A,
        cmd_notify_enc_change                          = 0x2B,

        cmd_error_broadcast                            = 0x2C,
        cmd_peripheral_scan_ext_async                  = 0x2D,
        cmd_peripheral_scan_complete_async             = 0x2E,
        cmd_gap_disconnect_event_async                 = 0x2F,

        cmd_clear_resolving_list                       = 0x30,
        cmd_add_to_resolving_list                      = 0x31,
        cmd_remove_from_resolving_list                 = 0x32,
        cmd_write_peer_secret_to_store_by_address      = 0x33,
        cmd_set_irk                                    = 0x34,
        cmd_get_peer_ota_address_if_in_resolving_list  = 0x35,
        cmd_clear_all_consistent_store_config_values   = 0x36,
        cmd_reset_immediately_without_ack              = 0x37,

        cmd_peripheral_scan_extended_async             = 0x38, // DEPRECATED SCAN TYPE

        /// <summary>
        /// Frames the dongle sends unprompted when a procedure that an earlier command started has
        /// completed.
        /// </summary>
        cmd_phy_update_procedure_complete_event_async  = 0x39,
        cmd_dle_complete_event_async                   = 0x3A,
        cmd_service_changed_write_complete_event_async = 0x3B,
        cmd_connection_param_update_complete_event_async = 0x3C,
        cmd_gap_adv_delete_event_async                 = 0x3D,
        cmd_gap_adv_end_event_async                    = 0x3E,

        /// <summary>
        /// Only firmware 2.0 and later knows this command.
        /// </summary>
        AddWhiteListEntry                              = 0x3F,
    }

    /// <summary>
    /// Bits combine in a header's raw Flags byte; 0x0A, for example, carries flag_error (2) and
    /// flag_partial_payload (8) together.
    /// </summary>
    public enum HeaderFlags : byte // this MUST match the uint8_t on the wire!
    {
        flag_async_result       = 1 << 0,
        flag_error              = 1 << 1,
        flag_notification       = 1 << 2,
        flag_partial_payload    = 1 << 3
    }

    /// <summary>
    /// Byte-backed and gapless from 0x00 to 0x0F, so a received code above 0x0F has no name.
    /// </summary>
    public enum BluetoothAttributeProtocolErrorCode : byte
    {
        Success                         = 0x00,
        InvalidHandle                   = 0x01,
        ReadNotPermitted                = 0x02,
        WriteNotPermitted               = 0x03,
        InvalidPDU                      = 0x04,
        InsufficientAuthentication      = 0x05,
        RequestNotSupported             = 0x06,
        InvalidOffset                   = 0x07,
        InsufficientAuthorization       = 0x08,
        PrepareQueueFull                = 0x09,
        AttributeNotFound               = 0x0A,
        AttributeNotLong                = 0x0B,
        InsufficientEncryptionKeySize   = 0x0C,
        InvalidAttributeValueLength     = 0x0D,
        UnlikelyError                   = 0x0E,
        InsufficientEncryption          = 0x0F
    }

    /// <summary>
    /// Flags is a plain byte rather than HeaderFlags, so it can hold bits outside the enum.
    /// CheckHeaderFlagsFor takes one HeaderFlags value to test against it.
    /// </summary>
    public interface INordicVCPCmdHeader : IWireStructure
    {
        NordicCommand Cmd { get; set; }
        byte          Flags { get; set; }
        /// <summary>
        /// Being a ushort, one header can describe at most 65535 payload bytes.
        /// </summary>
        ushort        PayloadLength { get; set; }

        /// <summary>
        /// Read-only; its Offset and TotalLen are also ushort, so a split payload is bounded by the
        /// same 65535-byte limit.
        /// </summary>
        INordicLargePayload PartialPayload { get; }

        bool CheckHeaderFlagsFor(HeaderFlags flag);
    }

    // class is not intended to be implemented, created directly or extended
    public interface INordicVCPCommand
    {
        INordicVCPCmdHeader Header { get; set; }
        /// <summary>
        /// Header and payload are both settable, so a command object can be filled in after
        /// construction.
        /// </summary>
        Memory<byte> Store { get; set; }
    }

    public interface INordicLargePayload : IWireStructure
    {
        ushort Offset { get; }
        ushort TotalLen { get; }
    }

    public interface INordicByteLayerComms : IConnectable
    {
        /// <summary>
        /// A separate open path that takes both a timeout and a token, alongside the IConnectable
        /// open methods.
        /// </summary>
        Task OpenForEnumerationAsync(TimeSpan maxWait, CancellationToken token);

        /// <summary>
        /// Disconnect events go to IProgress consumers keyed by ulong, and each consumer chooses
        /// whether it also takes broadcasts.
        /// </summary>
        IReporterKeyed<ulong, IDisconnectEvent> PeripheralDisconnectReporter { get; }

        IReporter<IPeriphDiscoveryScan> PeriphDiscoveryReporter { get; }

        /// <summary>
        /// Notifications go to Action callbacks keyed by ushort through an ordered reporter, rather
        /// than to IProgress sinks.
        /// </summary>
        IOrderedReporterKeyed<ushort, IAttributeNotification> GATTNotificationReporter { get; }

        /// <summary>
        /// Keyed by int, like INordicTransactionHandle.TransactionKey. Under IKeyedProducerQueue's
        /// contract, consumer callbacks run synchronously on the posting thread, so a slow callback
        /// holds up delivery to the others.
        /// </summary>
        IKeyedProducerQueue<INordicVCPCommand, int> AsyncResponseProducer { get; }

        /// <summary>
        /// Awaits one reply command. commandLen bounds how many bytes of the buffer are used, and
        /// respTimeout is optional.
        /// </summary>
        Task<INordicVCPCommand> SendCommandAsync(NordicCommand command, byte[] writeBuffer, int commandLen, TimeSpan? respTimeout = null);
        Task<INordicVCPCommand> SendCommandAsync(NordicCommand command, Byte[] payload, int commandLen, CancellationToken token, TimeSpan? respTimeout = null);

        /// <summary>
        /// Unlike SendCommandAsync, returns a disposable handle with an int key instead of a single
        /// reply, and hands responses to responseCallback. acceptAsyncBroadcasts parallels the
        /// acceptBroadcasts choice on IKeyedProducerQueue consumers.
        /// </summary>
        Task<INordicTransactionHandle> StartTransactionAndProcessResponsesAsync(NordicCommand command, Byte[] payload, int commandLen,
            Action<INordicVCPCommand> responseCallback, CancellationToken token, bool acceptAsyncBroadcasts, TimeSpan? respTimeout = null);

        /// <summary>
        /// Hands back an IDisposable rather than a lock object, so a using block bounds the
        /// exclusive section.
        /// </summary>
        Task<IDisposable> GetLockHandleForExclusiveTransactionProcessingAsync();

        Task FlushReadBuffer();

        Task FlushWriteBuffer();
    }

    /// <summary>
    /// Disposable, so a using block scopes the transaction whose key it carries.
    /// </summary>
    public interface INordicTransactionHandle : IDisposable
    {
        int TransactionKey { get; }
    }
}
