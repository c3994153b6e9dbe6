/*
 * Gathers the plain value types the BLE layer uses to report results and to describe radio,
 * advertising, security and GAP state. Most enums are simple numbered lists, but several hold bit
 * masks that callers combine or test with bitwise operators. Some are byte-backed, so a received
 * byte casts straight to them. A byte that matches no member still casts without error; it just
 * has no name.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    /// <summary>
    /// Success is 0 and every failure is negative, so any result below zero means the command did
    /// not succeed.
    /// </summary>
    public enum SimpleCommandResponse
    {
        TimedOut = -16,
        InvalidParameters = -8,
        AlreadyInProgress = -4,
        NotConnected = -2,
        Success = 0
    }

    /// <summary>
    /// Bits combine: a link that is encrypted and bonded reads Encrypted | Bonded = 3, and
    /// HasFlag(Bonded) tests just one part.
    /// </summary>
    [Flags]
    public enum SecurityFlags
    {
        None = 0,
        Encrypted = 1 << 0,
        Bonded = 1 << 1
    }

    /// <summary>
    /// As with SimpleCommandResponse, only Success is non-negative. These are distinct values, not
    /// bits: OR-ing them gives nothing meaningful, for example TimedOut | InUse = -1, which is just
    /// TimedOut again.
    /// </summary>
    public enum OpenCloseResults
    {
        UnknownError = -16,
        Disconnected = -8,
        NotOpen = -4,
        InUse = -2,
        TimedOut = -1,
        Success = 0
    }

    /// <summary>
    /// Numbered in sequence from Standby 0 to Connected 4; each value names one state, not a
    /// combination.
    /// </summary>
    public enum GAPStates
    {
        Standby = 0,
        Advertising = 1,
        Scanning = 2,
        Initiated = 3,
        Connected = 4
    }

    /// <summary>
    /// Byte-backed, so a single received role byte casts directly: 0 is Central and 1 is
    /// Peripheral.
    /// </summary>
    public enum GAPConnectionRole : byte
    {
        Central = 0,
        Peripheral = 1
    }

    /// <summary>
    /// Sequential numbers, not bits: LE1M | LE2M yields 3, which is LECoded. All is its own value,
    /// 4, rather than a union of the others.
    /// </summary>
    public enum ExtendedPHYVariants
    {
        Legacy = 0,
        LE1M = 1,
        LE2M = 2,
        LECoded = 3,
        All = 4
    }

    /// <summary>
    /// Each member is one distinct bit (1, 2, 4, 8, 0x10), so properties are OR-ed together; a
    /// connectable, scannable legacy set is 1 | 2 | 0x10 = 0x13.
    /// </summary>
    public enum ExtAdvProps
    {
        BLE_HCI_ADV_CONN_MASK = 1,
        BLE_HCI_ADV_SCAN_MASK = 2,
        BLE_HCI_ADV_DIRECT_MASK = 4,
        BLE_HCI_ADV_SCAN_RSP_MASK = 8,
        BLE_HCI_ADV_LEGACY_MASK = 0x10
    }

    /// <summary>
    /// The data status sits in bits 5 and 6. AND a value with BLE_HCI_ADV_DATA_STATUS_MASK (0x60)
    /// and compare the result: for 0x35, 0x35 &amp; 0x60 = 0x20, which is INCOMPLETE, while a
    /// result of 0 means COMPLETE.
    /// </summary>
    public enum ExtAdvDataStat
    {
        BLE_GAP_EXT_ADV_DATA_STATUS_COMPLETE = 0,
        BLE_GAP_EXT_ADV_DATA_STATUS_INCOMPLETE = 0x20,
        BLE_GAP_EXT_ADV_DATA_STATUS_TRUNCATED = 0x40,
        BLE_HCI_ADV_DATA_STATUS_MASK = 0x60
    }

    /// <summary>
    /// Levels rise numerically from 0 to 3, so an ordered comparison such as level &gt;=
    /// EncryptedAndPaired selects that level and every one above it.
    /// </summary>
    public enum SecurityLevel
    {
        Unpaired = 0,
        Encryted = 1,
        EncryptedAndPaired = 2,
        AdvancedEncryptedPaired = 3
    }

    public enum SecurityMode
    {
        NoSigning = 0,
        SigningPairedUnpaired = 1,
        MixedMode = 2
    }

    /// <summary>
    /// No member has the value 2, so a raw event byte of 2 casts to an unnamed GAPEventCodes value,
    /// as does any byte above 23.
    /// </summary>
    public enum GAPEventCodes : byte
    {
        BLE_GAP_EVENT_CONNECT = 0,
        BLE_GAP_EVENT_DISCONNECT = 1,
        BLE_GAP_EVENT_CONN_UPDATE = 3,
        BLE_GAP_EVENT_CONN_UPDATE_REQ = 4,
        BLE_GAP_EVENT_L2CAP_UPDATE_REQ = 5,
        BLE_GAP_EVENT_TERM_FAILURE = 6,
        BLE_GAP_EVENT_DISC = 7,
        BLE_GAP_EVENT_DISC_COMPLETE = 8,
        BLE_GAP_EVENT_ADV_COMPLETE = 9,
        BLE_GAP_EVENT_ENC_CHANGE = 10,
        BLE_GAP_EVENT_PASSKEY_ACTION = 11,
        BLE_GAP_EVENT_NOTIFY_RX = 12,
        BLE_GAP_EVENT_NOTIFY_TX = 13,
        BLE_GAP_EVENT_SUBSCRIBE = 14,
        BLE_GAP_EVENT_MTU = 15,
        BLE_GAP_EVENT_IDENTITY_RESOLVED = 16,
        BLE_GAP_EVENT_REPEAT_PAIRING = 17,
        BLE_GAP_EVENT_PHY_UPDATE_COMPLETE = 18,
        BLE_GAP_EVENT_EXT_DISC = 19,
        BLE_GAP_EVENT_PERIODIC_SYNC = 20,
        BLE_GAP_EVENT_PERIODIC_REPORT = 21,
        BLE_GAP_EVENT_PERIODIC_SYNC_LOST = 22,
        BLE_GAP_EVENT_SCAN_REQ_RCVD = 23,
    }

    /// <summary>
    /// Byte-backed; 0x2B, 0x31 and 0x33 have no name, and any value above 0x44 other than 0xFF also
    /// casts to an unnamed value.
    /// </summary>
    public enum BLELinkLayerErrorCodes : byte
    {
        BLE_ERR_SUCCESS                 = 0,
        BLE_ERR_UNKNOWN_HCI_CMD         = 0x01,
        BLE_ERR_UNK_CONN_ID             = 0x02,
        BLE_ERR_HW_FAIL                 = 0x03,
        BLE_ERR_PAGE_TMO                = 0x04,
        BLE_ERR_AUTH_FAIL               = 0x05,
        BLE_ERR_PINKEY_MISSING          = 0x06,
        BLE_ERR_MEM_CAPACITY            = 0x07,
        BLE_ERR_CONN_SPVN_TMO           = 0x08,
        BLE_ERR_CONN_LIMIT              = 0x09,
        BLE_ERR_SYNCH_CONN_LIMIT        = 0x0A,
        BLE_ERR_ACL_CONN_EXISTS         = 0x0B,
        BLE_ERR_CMD_DISALLOWED          = 0x0C,
        BLE_ERR_CONN_REJ_RESOURCES      = 0x0D,
        BLE_ERR_CONN_REJ_SECURITY       = 0x0E,
        BLE_ERR_CONN_REJ_BD_ADDR        = 0x0F,
        BLE_ERR_CONN_ACCEPT_TMO         = 0x10,
        BLE_ERR_UNSUPPORTED             = 0x11,
        BLE_ERR_INV_HCI_CMD_PARMS       = 0x12,
        BLE_ERR_REM_USER_CONN_TERM      = 0x13,
        BLE_ERR_RD_CONN_TERM_RESRCS     = 0x14,
        BLE_ERR_RD_CONN_TERM_PWROFF     = 0x15,
        BLE_ERR_CONN_TERM_LOCAL         = 0x16,
        BLE_ERR_REPEATED_ATTEMPTS       = 0x17,
        BLE_ERR_NO_PAIRING              = 0x18,
        BLE_ERR_UNK_LMP                 = 0x19,
        BLE_ERR_UNSUPP_REM_FEATURE      = 0x1A,
        BLE_ERR_SCO_OFFSET              = 0x1B,
        BLE_ERR_SCO_ITVL                = 0x1C,
        BLE_ERR_SCO_AIR_MODE            = 0x1D,
        BLE_ERR_INV_LMP_LL_PARM         = 0x1E,
        BLE_ERR_UNSPECIFIED             = 0x1F,
        BLE_ERR_UNSUPP_LMP_LL_PARM      = 0x20,
        BLE_ERR_NO_ROLE_CHANGE          = 0x21,
        BLE_ERR_LMP_LL_RSP_TMO          = 0x22,
        BLE_ERR_LMP_COLLISION           = 0x23,
        BLE_ERR_LMP_PDU                 = 0x24,
        BLE_ERR_ENCRYPTION_MODE         = 0x25,
        BLE_ERR_LINK_KEY_CHANGE         = 0x26,
        BLE_ERR_UNSUPP_QOS              = 0x27,
        BLE_ERR_INSTANT_PASSED          = 0x28,
        BLE_ERR_UNIT_KEY_PAIRING        = 0x29,
        BLE_ERR_DIFF_TRANS_COLL         = 0x2A,
        BLE_ERR_QOS_PARM                = 0x2C,
        BLE_ERR_QOS_REJECTED            = 0x2D,
        BLE_ERR_CHAN_CLASS              = 0x2E,
        BLE_ERR_INSUFFICIENT_SEC        = 0x2F,
        BLE_ERR_PARM_OUT_OF_RANGE       = 0x30,
        BLE_ERR_PENDING_ROLE_SW         = 0x32,
        BLE_ERR_RESERVED_SLOT           = 0x34,
        BLE_ERR_ROLE_SW_FAIL            = 0x35,
        BLE_ERR_INQ_RSP_TOO_BIG         = 0x36,
        BLE_ERR_SEC_SIMPLE_PAIR         = 0x37,
        BLE_ERR_HOST_BUSY_PAIR          = 0x38,
        BLE_ERR_CONN_REJ_CHANNEL        = 0x39,
        BLE_ERR_CTLR_BUSY               = 0x3A,
        BLE_ERR_CONN_PARMS              = 0x3B,
        BLE_ERR_DIR_ADV_TMO             = 0x3C,
        BLE_ERR_CONN_TERM_MIC           = 0x3D,
        BLE_ERR_CONN_ESTABLISHMENT      = 0x3E,
        BLE_ERR_MAC_CONN_FAIL           = 0x3F,
        BLE_ERR_COARSE_CLK_ADJ          = 0x40,
        BLE_ERR_TYPE0_SUBMAP_NDEF       = 0x41,
        BLE_ERR_UNK_ADV_INDENT          = 0x42,
        BLE_ERR_LIMIT_REACHED           = 0x43,
        BLE_ERR_OPERATION_CANCELLED     = 0x44,
        BLE_ERR_MAX                     = 0xFF
    }

    // Constants for GATT (Generic Attribute Profile)
    public enum CharPropFlags : byte
    {
        /// <summary>
        /// Each property is one bit of a byte, so a characteristic that is readable and notifies
        /// carries 0x02 | 0x10 = 0x12, and each property is tested by AND-ing with its value.
        /// </summary>
        BLE_GATT_CHR_PROP_BROADCAST = 0x01,
        BLE_GATT_CHR_PROP_READ = 0x02,
        BLE_GATT_CHR_PROP_WRITE_NO_RSP = 0x04,
        BLE_GATT_CHR_PROP_WRITE = 0x08,
        BLE_GATT_CHR_PROP_NOTIFY = 0x10,
        BLE_GATT_CHR_PROP_INDICATE = 0x20,
        BLE_GATT_CHR_PROP_AUTH_SIGN_WRITE = 0x40,
        BLE_GATT_CHR_PROP_EXTENDED = 0x80
    }
}
