/*
 * Byte- and ushort-backed enums for values that appear in protocol frames: the zero connection
 * handle, the UUID width, the kind of feedback in an error report, and the entry type in a service
 * table header.
 */
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    public enum conn_handle_defines : ushort
    {
        no_conn = 0x0000
    }

    public enum UUIDType : byte
    {
        /// <summary>
        /// Each value equals the UUID width in bits: 0x10 is 16, 0x20 is 32 and 0x80 is 128.
        /// </summary>
        BLE_UUID_TYPE_16 = 0x10,
        BLE_UUID_TYPE_32 = 0x20,
        BLE_UUID_TYPE_128 = 0x80
    }

    public enum ha_error_flags : byte
    {
        err_code_only = 0,
        err_text_feedback = 1,
        err_struct_feedback = 2
    }

    public enum ha_service_table_header_type : byte
    {
        hi_svc = 0,
        hi_chr = 1,
        hi_dsc = 2
    }
}
