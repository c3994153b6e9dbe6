using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    /// <summary>
    /// Reads and decodes the tagged receiver data area; the header keyword and major version are
    /// what it checks a memory image against.
    /// </summary>
    public interface IDigitalReceiverMemoryDecoder
    {
        int ReceiverDataAreaMinimumSupportedMajorVersion { get; }
        int HeaderKeywordMagicValue { get; }

        /// <summary>
        /// Each listed area type must be present in the decoded data.
        /// </summary>
        Task<IDigitalReceiverData> ReadReceiverIdentificationAsync(params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes);

        Task<IDigitalReceiverData> ReadReceiverIdentificationAsync();

        /// <summary>
        /// This is used when initializing the card to an intended receiver type that is user determined - not currently detectable.
        /// </summary>
        Task InitializeCustomCasedReceiverPowerSettingAsync(IDigitalReceiverData digitalReceiverData, ReceiverPowerLevel powerLevel,
            CustomCasedReceiverModel model);
    }
}
