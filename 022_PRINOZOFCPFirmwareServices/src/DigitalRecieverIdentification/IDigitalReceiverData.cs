using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    /// <summary>
    /// Decoded fields from a receiver's identification memory; which of them are populated depends
    /// on the area types requested at read time.
    /// </summary>
    public interface IDigitalReceiverData
    {
        IReceiverDataAreaHeader Header { get; }
        bool IsInitialized { get; }
        int MatrixGain { get; }
        int MatrixOutput { get; }
        Side ReceiverSide { get; }
        int ReceiverType { get; }
        // (0,0) = unknown
        // (99,99) = developer (not production programmed)
        // (2,255) = standard manufaturing
        // (2,5) = external manufacturer
        // This is also determined by Manufacturing Data
        // 3,255 = external site - not known to be used in released programmers
        int Manufacturer { get; }
        /// <summary>
        /// Retrieves the raw digital receiver manufacturing data as a <see cref="string"/>. Use ManufacturingDataTranslator to parse the string into its individual fields,
        /// especially since this fields format has changed over releases - See <see cref="Common.Parameters.Translators.ManufacturingDataTranslator.ParseManufacturingData(string)"/>
        /// </summary>
        string RawManufacturingData { get; }
        int LotNumber { get; }
        // LotNumber+SerialNumber is unique across receiver production
        string SerialNumber { get; }
        // cable size in 1/1000 inch
        int CableSize { get; }
        int PowerLevel { get; }
        // This was never used but appears in manufacturing data and has been implemented in FCP.
        int? VentSize { get; }
        /// <summary>
        /// The undecoded tagged fields, as read, for types without a typed property.
        /// </summary>
        IReadOnlyCollection<ReceiverDataAreaTypeLengthValue> RawTypeLengthValueFields { get; }
    }
}
