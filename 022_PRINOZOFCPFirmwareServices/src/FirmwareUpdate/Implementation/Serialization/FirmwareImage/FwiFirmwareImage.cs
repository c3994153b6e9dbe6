namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.Definition.FirmwareStructures;
    using Common.Extensions.System;
    using Common.Parameters.MemoryModel;
    using Serialization.FwiFile;

    /// <summary>
    /// Serves images from a FWI file adapter and picks each load operation by an ID that the key
    /// provider returns for the configured platform. The application image merges every listed
    /// application ID that the adapter contains. The single-image getters fetch their ID directly,
    /// and activation image sets must resolve to two or three IDs that are present. The encryption
    /// type is read from the image conditions.
    /// </summary>
    public class FwiFirmwareImage : IBluetoothFirmwareImages, IFirmwareImage
    {
        private readonly FirmwarePlatform _firmwarePlatform;
        private readonly IFwiFileAdapter _firmwareFileAdapter;
        private readonly IFirmwareImageKeyProvider _imageKeyProvider;
        private readonly Dictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;

        public FwiFirmwareImage(FirmwarePlatform platform, IFwiFileAdapter firmwareFileAdapter,
            IFirmwareImageConditions imageConditions, IFirmwareImageKeyProvider imageKeyProvider,
            Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            // Platform is the only constructor argument stored without a null check.
            _firmwarePlatform = platform;

            ImageConditions = imageConditions.ThrowIfNull(nameof(imageConditions));
            _imageKeyProvider = imageKeyProvider.ThrowIfNull(nameof(imageKeyProvider));

            _firmwareFileAdapter = firmwareFileAdapter.ThrowIfNull(nameof(firmwareFileAdapter));
            _memoryBankProperties = memoryBankProperties.ThrowIfNull(nameof(memoryBankProperties));
        }

        public FirmwareEncryptionType EncryptionType
        {
            get { return ImageConditions.EncryptionType; }
        }

        public IFirmwareImageConditions ImageConditions { get; }

        public async Task<IObjectFile> GetImageAsync()
        {
            IObjectFile result = new ObjectFile(_memoryBankProperties);

            IReadOnlyList<string> applicationImageIds = _imageKeyProvider
                .GetApplicationImageIds(_firmwarePlatform).Where(_firmwareFileAdapter.ContainsLoadOperation).ToList();

            foreach (string imageId in applicationImageIds)
            {
                // Images are fetched one at a time in the key provider's order and merged into the
                // result with Add.
                IObjectFile image = await _firmwareFileAdapter.GetLoadOperationImageAsync(imageId).ConfigureAwait(false);
                result.Add(image);
            }

            return result;
        }

        public Task<IObjectFile> GetBluetoothImageAsync()
        {
            // Unlike the application image, no ContainsLoadOperation check is made here; a missing
            // ID is handled by the adapter.
            string imageId = _imageKeyProvider.GetBluetoothImageId(_firmwarePlatform);
            return _firmwareFileAdapter.GetLoadOperationImageAsync(imageId);
        }

        public Task<IObjectFile> GetRecoveryBluetoothImageAsync()
        {
            string imageId = _imageKeyProvider.GetRecoveryBluetoothImageId(_firmwarePlatform);
            return _firmwareFileAdapter.GetLoadOperationImageAsync(imageId);
        }

        public Task<IObjectFile> GetApplicationActivationImageAsync()
        {
            string imageId = _imageKeyProvider.GetApplicationActivationImageId(_firmwarePlatform);
            return _firmwareFileAdapter.GetLoadOperationImageAsync(imageId);
        }

        public Task<IObjectFile> GetNearFieldMagneticInductionImageAsync()
        {
            string imageId = _imageKeyProvider.GetNearFieldMagneticInductionImageId(_firmwarePlatform);
            return _firmwareFileAdapter.GetLoadOperationImageAsync(imageId);
        }

        /// <summary>
        /// Lets callers test for the wedge image before calling GetRsl10LpDspWedgeImage, which
        /// fetches the same ID without checking.
        /// </summary>
        public bool ContainsRsl10LpDspWedgeImage()
        {
            string imageId = _imageKeyProvider.GetRsl10LpDspWedgeImageId(_firmwarePlatform);
            return _firmwareFileAdapter.ContainsLoadOperation(imageId);
        }

        public Task<IObjectFile> GetRsl10LpDspWedgeImage()
        {
            string imageId = _imageKeyProvider.GetRsl10LpDspWedgeImageId(_firmwarePlatform);
            return _firmwareFileAdapter.GetLoadOperationImageAsync(imageId);
        }

        public Task<IObjectFile> GetOverwriteableApplicationParametersImageAsync()
        {
            string imageId = _imageKeyProvider.GetOverwriteableApplicationParametersImageId(_firmwarePlatform);
            return _firmwareFileAdapter.GetLoadOperationImageAsync(imageId);
        }

        public Task<IReadOnlyList<IObjectFile>> GetBluetoothActivationImagesAsync()
        {
            IReadOnlyList<string> applicationImageIds = _imageKeyProvider.GetBluetoothActivationImageIds(_firmwarePlatform);
            return GetActivationImagesAsync(_firmwareFileAdapter, applicationImageIds);
        }

        public Task<IReadOnlyList<IObjectFile>> GetRecoveryBluetoothActivationImagesAsync()
        {
            IReadOnlyList<string> applicationImageIds = _imageKeyProvider.GetRecoveryBluetoothActivationImageIds(_firmwarePlatform);
            return GetActivationImagesAsync(_firmwareFileAdapter, applicationImageIds);
        }

        /// <summary>
        /// Shared by both activation getters; it returns the images in the same order as the
        /// matching IDs.
        /// </summary>
        private static async Task<IReadOnlyList<IObjectFile>> GetActivationImagesAsync(IFwiFileAdapter imageFileAdapter,
            IReadOnlyList<string> imageIds)
        {
            List<IObjectFile> images = new List<IObjectFile>();
            // Only IDs present in the file count toward the limit. For example, four requested IDs
            // with three present pass, while two requested with one present throw.
            IReadOnlyList<string> matchingImageIds = imageIds.Where(imageFileAdapter.ContainsLoadOperation).ToList();

            if (matchingImageIds.Count < 2 || matchingImageIds.Count > 3)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Expecting either two (2) or three (3) activation image IDs, but found {matchingImageIds.Count} instead."));
            }

            foreach (string imageId in matchingImageIds)
            {
                // Fetches are awaited one after another, so the first adapter failure stops the
                // loop and no partial list is returned.
                IObjectFile image = await imageFileAdapter.GetLoadOperationImageAsync(imageId).ConfigureAwait(false);
                images.Add(image);
            }

            return images;
        }
    }
}
