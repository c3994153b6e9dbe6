/*
 * Creates firmware images for the target device from a data directory. It looks up the image entry
 * for the requested firmware version through the base class, then picks the image type from the
 * extension of the entry's first file. DE and EDF files are wrapped directly, while FWI files go
 * through the base class's asynchronous builder, which is awaited synchronously. The list of
 * supported entries comes from a possibly encrypted collection file in the same directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.Protocols.SSI.Wired;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    public class TargetFirmwareImageProvider : FwiFirmwareImageProviderBase, IFirmwareImageProvider, IBluetoothFirmwareImageProvider
    {
        public const string DefaultCollectionEntityFileName = "TargetFirmwareData.xml";

        private readonly IApplicationCache _applicationCache;
        private readonly ISerializer<TargetFirmwareCollectionEntity> _firmwareCollectionSerializer;

        public TargetFirmwareImageProvider(
            SsiProtocol protocol,
            IFirmwareImageConditionsFactory imageConditionsFactory,
            IDirectoryService directoryService = null,
            IFirmwareImageKeyProvider imageKeyProvider = null,
            IApplicationCache overrideApplicationCache = null,
            IFwiFileAdapterFactory imageFileAdapterFactory = null,
            ISerializer<FwiFileEntity> fwiFileEntitySerializer = null,
            ISerializer<TargetFirmwareCollectionEntity> firmwareCollectionSerializer = null)
            : base(protocol, imageConditionsFactory, directoryService, imageKeyProvider, imageFileAdapterFactory, fwiFileEntitySerializer)
        {
            _applicationCache = overrideApplicationCache ?? ApplicationCache.Common;
            // By default the collection file is read with an encrypting XML serializer.
            _firmwareCollectionSerializer = firmwareCollectionSerializer ?? new XmlSerializer<TargetFirmwareCollectionEntity>().WithEncryption();
        }

        public IFirmwareImage CreateFirmwareImage(string dataDirectory, string globalFirmwareUpdateAssetDataDirectory, FirmwareVersion firmwareVersion)
        {
            // The returned entity decides the format, so every file listed in it is treated as
            // being of the first file's type.
            FirmwareImageEntity imageEntity = GetFirmwareImageEntity(dataDirectory, firmwareVersion);
            FileFormat format = GetFirmwareFileFormat(imageEntity);
            switch (format)
            {
                case FileFormat.DE:
                    return new DeFirmwareImage(dataDirectory, ProtectedDirectoryService, imageEntity, FirmwareProtocol.MemoryBankProperties);
                case FileFormat.EDF:
                    return new EdfFirmwareImage(dataDirectory, ProtectedDirectoryService, imageEntity, FirmwareProtocol.MemoryBankProperties);
                case FileFormat.FWI:
                    // Blocks the calling thread until the asynchronous build finishes.
                    return CreateFirmwareImagesAsync(dataDirectory, globalFirmwareUpdateAssetDataDirectory, firmwareVersion.FirmwarePlatform, imageEntity).AwaitSynchronously();
                default:
                    throw new ArgumentOutOfRangeException(Invariant($"Unrecognized file format: {format}."));
            }
        }

        public IBluetoothFirmwareImages CreateBluetoothFirmwareImages(string dataDirectory, string globalFirmwareUpdateAssetDataDirectory, FirmwareVersion firmwareVersion)
        {
            // Returns null when the created image does not implement the Bluetooth image
            // interface, for example for DE or EDF images.
            return CreateFirmwareImage(dataDirectory, globalFirmwareUpdateAssetDataDirectory, firmwareVersion) as IBluetoothFirmwareImages;
        }

        protected override IReadOnlyList<FirmwareImageEntity> GetSupportedImageEntities(string dataDirectory)
        {
            // The collection file is looked up again and deserialized on every call, and nothing
            // is cached here.
            string path = Path.Combine(dataDirectory, DefaultCollectionEntityFileName);
            path = ProtectedDirectoryService.FindEncryptedFilePath(path);
            TargetFirmwareCollectionEntity collectionEntity = _firmwareCollectionSerializer.DeserializeFromFile(path, ProtectedDirectoryService);
            return collectionEntity.TargetFirmwareVersions;
        }

        private static FileFormat GetFirmwareFileFormat(FirmwareImageEntity entity)
        {
            // Read outside the try block, so an entity with no files throws without the wrapping
            // message below.
            string path = entity.Files[0].Path;
            try
            {
                // Drops the leading dot, and parsing ignores case. For example, "image.edf" gives
                // "edf", which maps to EDF. A path with no extension makes Substring throw, and
                // that error is wrapped below.
                string fileExtension = Path.GetExtension(path).Substring(1);
                return (FileFormat)Enum.Parse(typeof(FileFormat), fileExtension, true);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(Invariant($"Unrecognized firmware image file extension:{Environment.NewLine}\t{path}"), e);
            }
        }

        private enum FileFormat
        {
            DE,
            EDF,
            FWI,
        }
    }
}
