using PRINOZO.Common.Parameters.MemoryModel;


namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public interface IBluetoothFirmwareImages
    {
        FirmwareEncryptionType EncryptionType { get; }
        IFirmwareImageConditions ImageConditions { get; }
        Task<IObjectFile> GetImageAsync();
        Task<IObjectFile> GetBluetoothImageAsync();
        Task<IObjectFile> GetRecoveryBluetoothImageAsync();
        Task<IObjectFile> GetApplicationActivationImageAsync();
        Task<IObjectFile> GetNearFieldMagneticInductionImageAsync();
        bool ContainsRsl10LpDspWedgeImage();
        Task<IObjectFile> GetRsl10LpDspWedgeImage();
        Task<IObjectFile> GetOverwriteableApplicationParametersImageAsync();
        Task<IReadOnlyList<IObjectFile>> GetBluetoothActivationImagesAsync();
        Task<IReadOnlyList<IObjectFile>> GetRecoveryBluetoothActivationImagesAsync();
    }
}
