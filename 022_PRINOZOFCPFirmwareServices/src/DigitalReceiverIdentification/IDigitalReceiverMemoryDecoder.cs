/*
 * Decodes receiver identification from memory. One overload takes the data-area value types the
 * caller requires, and the other takes none.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public interface IDigitalReceiverMemoryDecoder
{
    int ReceiverDataAreaMinimumSupportedMajorVersion { get; }
    int HeaderKeywordMagicValue { get; }

    Task<IDigitalReceiverData> ReadReceiverIdentificationAsync(params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes);
    Task<IDigitalReceiverData> ReadReceiverIdentificationAsync();
}
