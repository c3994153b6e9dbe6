#region Using Directives

using System;
using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    /// <summary>This interface defines the structure of the portion of the prefix header of the Device Service Table which describes the service table's variable/unbounded rcord length.</summary>
    public interface IGATTServiceTableRowHeader : IWireStructure
    {
        /// <summary>An enumeration which defines the various type of record which will be contained in the Service Table</summary>
        ha_service_table_header_type EntryType { get; }
        /// <summary>The length of the uuid portion of the record. This value is used to determine the type of UUID record which follows the length attribute.</summary>
        Byte Len { get; }
    }
}
