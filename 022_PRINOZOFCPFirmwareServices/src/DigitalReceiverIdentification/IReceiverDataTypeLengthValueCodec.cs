/*
 * Converts one kind of type-length-value field between bytes and type T. IsSupported tells which
 * data-area types a codec handles.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public interface IReceiverDataTypeLengthValueCodec<T>
{
    bool IsSupported(ReceiverDataAreaType receiverDataAreaType);
        
    IReadOnlyCollection<byte> Encode(T decoded);

    T Decode(IReadOnlyCollection<byte> encoded);
}

public interface IReceiverDataTypeLengthValueCodecFactory
{
    /// <summary>
    /// If these arguments are omitted, the codec uses a 100-point spectrum and an offset of 50.
    /// </summary>
    IReceiverDataTypeLengthValueCodec<IReadOnlyCollection<double>> CreateBitpackedSensitivityCodec(double baselineValue, int spectrumSize = 100, int offsetFromBaseline = 50);
}
