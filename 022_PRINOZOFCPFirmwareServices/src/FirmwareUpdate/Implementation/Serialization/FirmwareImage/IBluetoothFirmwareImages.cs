/*
 * Extends a firmware image with asynchronous getters for each Bluetooth-related object file, plus
 * the image conditions that go with them.
 */
using PRINOZO.Common.Parameters.MemoryModel;


namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    /// <summary>The image set of a Bluetooth device; its main firmware image is the set's own.</summary>
    public interface IBluetoothFirmwareImages : IFirmwareImage
    {
        IFirmwareImageConditions ImageConditions { get; }
        Task<IObjectFile> GetBluetoothImageAsync();
        Task<IObjectFile> GetRecoveryBluetoothImageAsync();
        Task<IObjectFile> GetApplicationActivationImageAsync();
        Task<IObjectFile> GetNearFieldMagneticInductionImageAsync();
        /// <summary>
        /// Only the Rsl10LpDspWedge image has an existence check, so call this before
        /// GetRsl10LpDspWedgeImage, which returns a Task even though it lacks the Async suffix.
        /// </summary>
        bool ContainsRsl10LpDspWedgeImage();
        Task<IObjectFile> GetRsl10LpDspWedgeImage();
        Task<IObjectFile> GetOverwriteableApplicationParametersImageAsync();
        /// <summary>
        /// The two activation lookups return lists of object files, unlike the single files
        /// returned by the getters above.
        /// </summary>
        Task<IReadOnlyList<IObjectFile>> GetBluetoothActivationImagesAsync();
        Task<IReadOnlyList<IObjectFile>> GetRecoveryBluetoothActivationImagesAsync();
    }
}
