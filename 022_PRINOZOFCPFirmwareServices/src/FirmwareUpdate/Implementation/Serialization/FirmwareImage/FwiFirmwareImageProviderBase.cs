/*
 * Finds the firmware image entry for a requested version and turns its FWI files into an
 * FwiFirmwareImage. Subclasses supply the supported entries. GetFirmwareImageEntity selects one by
 * version, and CreateFirmwareImagesAsync loads each listed file, merges conditions, builds image
 * conditions and an adapter, and wraps them. Only the protocol and the conditions factory are
 * required; the other dependencies fall back to shared defaults.
 */
namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FirmwareImage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.ComponentFramework;
    using Common.Definition.FirmwareStructures;
    using Common.Extensions.System;
    using Common.Serialization;
    using FirmwareLoad;
    using FirmwareLoad.Implementation.Serialization.FwiFile;
    using Protocols.SSI.Wired;
    using Serialization.FwiFile;

    public abstract class FwiFirmwareImageProviderBase
    {
        private readonly IFirmwareImageKeyProvider _imageKeyProvider;
        private readonly ISerializer<FwiFileEntity> _fwiFileEntitySerializer;
        private readonly IFwiFileAdapterFactory _firmwareImageFileAdapterFactory;

        [SubMembersNeedDependencies]
        private readonly IFirmwareImageConditionsFactory _imageConditionsFactory;

        protected readonly SsiProtocol FirmwareProtocol;
        protected readonly IDirectoryService ProtectedDirectoryService;

        protected FwiFirmwareImageProviderBase(SsiProtocol protocol, IFirmwareImageConditionsFactory imageConditionsFactory,
            IDirectoryService directoryService = null, IFirmwareImageKeyProvider imageKeyProvider = null,
            IFwiFileAdapterFactory imageFileAdapterFactory = null,
            ISerializer<FwiFileEntity> fwiFileEntitySerializer = null)
        {
            FirmwareProtocol = protocol.ThrowIfNull(nameof(protocol));
            _imageConditionsFactory = imageConditionsFactory.ThrowIfNull(nameof(imageConditionsFactory));

            ProtectedDirectoryService = directoryService ?? DirectoryService.Common;
            _imageKeyProvider = imageKeyProvider ?? TargetFirmwareImageKeyProvider.Common;
            // The default serializer is the YAX serializer with encryption added, used to read
            // every FWI file entity.
            _fwiFileEntitySerializer = fwiFileEntitySerializer ??
                                       new YaxSerializer<FwiFileEntity>().WithEncryption<FwiFileEntity>();
            // The default adapter factory takes the memory layout from the protocol.
            _firmwareImageFileAdapterFactory = imageFileAdapterFactory ??
                                               new FwiFileAdapterFactory(ProtectedDirectoryService,
                                                   FirmwareProtocol.MemoryBankProperties);
        }

        protected abstract IReadOnlyList<FirmwareImageEntity> GetSupportedImageEntities(string dataDirectory);

        protected FirmwareImageEntity GetFirmwareImageEntity(string dataDirectory, FirmwareVersion firmwareVersion)
        {
            // GetSupportedImageEntities is called on each lookup. If several entries share a
            // version, the first one wins.
            FirmwareImageEntity result = GetSupportedImageEntities(dataDirectory).FirstOrDefault(fw => fw.FirmwareVersion.Equals(firmwareVersion));

            if (result == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"No firmware package is defined for firmware version {firmwareVersion}."));
            }

            // A null Files array makes Any throw ArgumentNullException rather than reaching this
            // check.
            if (!result.Files.Any())
            {
                throw new InvalidDataException(
                    FormattableString.Invariant(
                        $"The collection entity for version {firmwareVersion} does not have firmware image files."));
            }

            return result;
        }

        protected async Task<IBluetoothFirmwareImages> CreateFirmwareImagesAsync(string firmwareImageDirectory,
            string globalFirmwareUpdateAssetsDirectory, FirmwarePlatform platform, FirmwareImageEntity imageEntity)
        {
            // Indexes line up with imageEntity.Files, so entity i was loaded from file i.
            FwiFileEntity[] fileEntities = new FwiFileEntity[imageEntity.Files.Length];
            // The set uses the shared condition comparer, so a condition listed by several files
            // is passed on only once.
            HashSet<Condition> combinedConditions = new HashSet<Condition>(ConditionEqualityComparer.Common);

            for (int i = 0; i < fileEntities.Length; i++)
            {
                FirmwareImageFileEntity firmwareFile = imageEntity.Files[i];
                string fullPath = Path.Combine(firmwareImageDirectory, firmwareFile.Path);
                fullPath = ProtectedDirectoryService.FindEncryptedFilePath(fullPath);

                fileEntities[i] = FwiFileEntity.Load(fullPath, ProtectedDirectoryService, _fwiFileEntitySerializer);

                // Null conditions are treated as empty, so a file without conditions adds nothing.
                foreach (Condition condition in firmwareFile.Conditions ?? new Condition[0])
                {
                    combinedConditions.Add(condition);
                }
            }

            // The factory receives both the merged conditions from the image entry and the
            // condition definitions from every loaded FWI file.
            IFirmwareImageConditions imageConditions = await _imageConditionsFactory.CreateImageConditionsAsync(platform,
                    combinedConditions.ToList(), fileEntities.SelectMany(x => x.ConditionDefinitions).ToList(),
                    globalFirmwareUpdateAssetsDirectory)
                .ConfigureAwait(false);

            // The first file alone sets the base directory passed to the adapter, and it is
            // resolved the same way as in the loop.
            string firstFile = ProtectedDirectoryService.FindEncryptedFilePath(Path.Combine(firmwareImageDirectory,
                imageEntity.Files[0].Path));

            string baseFirmwareDirectory = ProtectedDirectoryService.GetParentDirectory(firstFile);

            IFwiFileAdapter imageFileAdapter = _firmwareImageFileAdapterFactory.CreateAdapter(fileEntities,
                baseFirmwareDirectory, imageConditions);

            // Memory bank properties come from the protocol, matching the layout the default
            // adapter factory uses.
            return new FwiFirmwareImage(platform, imageFileAdapter, imageConditions, _imageKeyProvider,
                FirmwareProtocol.MemoryBankProperties);
        }
    }
}
