/*
 * Read-only snapshot of a receiver's identification data: a data-area header and decoded fields,
 * alongside the raw type-length-value fields.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public interface IDigitalReceiverData
{
    IReceiverDataAreaHeader Header { get; }
    bool IsInitialized { get; }
    int MatrixGain { get; }
    int MatrixOutput { get; }
    Side ReceiverSide { get; }
    int ReceiverType { get; }
    int Manufacturer { get; }
    string RawManufacturingData { get; }
    int LotNumber { get; }
    string SerialNumber { get; }
    int CableSize { get; }
    int PowerLevel { get; }
    /// <summary>
    /// VentSize and the two baseline sensitivities are the only nullable value-type members here,
    /// so callers must handle a missing value.
    /// </summary>
    int? VentSize { get; }
    /// <summary>
    /// A [Flags] set, so test each capability bit on its own rather than comparing the whole value.
    /// </summary>
    SensorCapabilityFlags SensorCapabilities { get; }
    double? ReceiverBaselineSensitivity { get; }
    double? MicrophoneBaselineSensitivity { get; }
    Spectrum ReceiverSensitivitySpectrum { get; }
    Spectrum MicrophoneSensitivitySpectrum { get; }
    IReadOnlyCollection<ReceiverDataAreaTypeLengthValue> RawTypeLengthValueFields { get; }
}
