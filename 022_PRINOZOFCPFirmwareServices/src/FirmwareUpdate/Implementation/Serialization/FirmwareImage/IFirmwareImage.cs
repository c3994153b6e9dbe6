/*
 * Declares a firmware image that loads its object file asynchronously and reports its encryption
 * type.
 */
using PRINOZO.Common.Parameters.MemoryModel;


namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public interface IFirmwareImage
    {
        Task<IObjectFile> GetImageAsync();
        FirmwareEncryptionType EncryptionType { get; }
    }
}
