/*
 * FWI image provider for lizard brain updates. The base-class hook is overridden so image entities
 * come from a lizard brain collection file in the data directory; the file is resolved to its
 * encrypted path, deserialized and then denormalized into a flat list.
 * CreateBluetoothFirmwareImages looks up the entity for a firmware version and blocks until the
 * base class's asynchronous image creation finishes.
 */
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    /// <inheritdoc cref="FwiFirmwareImageProviderBase" />
    public class LizardBrainFirmwareImageProvider : FwiFirmwareImageProviderBase, IBluetoothFirmwareImageProvider
    {
        #region Member Variables

        /// <summary>
        /// Collection file expected in each data directory; it is public so other code can build
        /// the same path.
        /// </summary>
        public const string DefaultCollectionEntityFileName = "SassiFwiData.xml";

        /// <summary>
        /// Reads the lizard brain collection file; unlike the other dependencies it has no default
        /// and must be supplied.
        /// </summary>
        private readonly ISerializer<FwiLizardBrainCollectionEntity> _lizardBrainCollectionSerializer;

        #endregion

        #region Construction

        /// <summary>
        /// Creates an instance of <see cref="LizardBrainFirmwareImageProvider" />
        /// </summary>
        public LizardBrainFirmwareImageProvider(
            SsiProtocol protocol,
            IFirmwareImageConditionsFactory imageConditionsFactory,
            ISerializer<FwiLizardBrainCollectionEntity> lizardBrainCollectionSerializer,
            IDirectoryService directoryService = null,
            IFirmwareImageKeyProvider imageKeyProvider = null,
            IFwiFileAdapterFactory imageFileAdapterFactory = null,
            ISerializer<FirmwareLoad.Implementation.Serialization.FwiFile.FwiFileEntity> fwiFileEntitySerializer = null)
        : base(protocol, imageConditionsFactory, directoryService, imageKeyProvider, imageFileAdapterFactory, fwiFileEntitySerializer)
        {
            // Every other dependency is optional and passed straight to the base constructor.
            _lizardBrainCollectionSerializer = lizardBrainCollectionSerializer.ThrowIfNull(nameof(lizardBrainCollectionSerializer));
        }

        #endregion
        #region FwiFirmwareImageProviderBase Members

        /// <summary>
        /// The file is reread on each call, because no result is cached here.
        /// </summary>
        protected override IReadOnlyList<FirmwareImageEntity> GetSupportedImageEntities(string dataDirectory)
        {
            var path = Path.Combine(dataDirectory, DefaultCollectionEntityFileName);
            // Uses the base class's directory service both to resolve the encrypted path and to
            // deserialize.
            path = Common.Serialization.DirectoryServiceExtensions.FindEncryptedFilePath(ProtectedDirectoryService, path);
            // Deserialize FWI for lizard brain
            var deserializedLizardBrainCollectionEntity = _lizardBrainCollectionSerializer.DeserializeFromFile(
                path, ProtectedDirectoryService);

            // Denormalize lizard brain FWI entity
            return deserializedLizardBrainCollectionEntity.Denormalize();
        }

        #endregion
        #region IBluetoothFirmwareImageProvider Members

        public IBluetoothFirmwareImages CreateBluetoothFirmwareImages(string dataDirectory, string globalFirmwareUpdateAssetDataDirectory, FirmwareVersion firmwareVersion)
        {
            // Selects the image entity that matches this firmware version from the data directory.
            var imageEntity    = GetFirmwareImageEntity(dataDirectory, firmwareVersion);
            // AwaitSynchronously blocks the calling thread until the asynchronous creation
            // finishes; the platform passed on is taken from the version.
            return CreateFirmwareImagesAsync(dataDirectory, globalFirmwareUpdateAssetDataDirectory, firmwareVersion.FirmwarePlatform, imageEntity).AwaitSynchronously();
        }

        #endregion
    }
}
