/*
 * Reads a firmware manifest, records its firmware version, application id and configuration
 * version, and flattens the manifest's folder tree into a list of file paths rooted at the
 * manifest's directory. The constructor validates the path and then deserializes the manifest in
 * one pass, which fills both the version properties and the file list. Load locates the manifest
 * from any path inside an "interface" folder. The lookup methods then answer queries against that
 * in-memory list only, never against the disk.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

#endregion

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    public class FirmwareManifestEntityWrapper
    {
        /// <summary>
        /// Parent directory of the manifest; every listed path and every folder query is resolved
        /// relative to it.
        /// </summary>
        private readonly string _versionRootPath;

        public int ApplicationId { get; private set; }
        private FileInfo[] Files { get; }
        public FirmwareVersion Version { get; private set; }
        public FirmwareConfigurationVersion ConfigurationVersion { get; private set; }

        public FirmwareManifestEntityWrapper(string manifestPath, IDirectoryService? directoryService = null,
                                             ISerializer<FirmwareManifestEntity>? serializer = null,
                                             string? subFolderToUnpack = null, bool unpackSubDirectories = true)
        {
            directoryService ??= DirectoryService.Common;
            serializer ??= new XmlSerializer<FirmwareManifestEntity>();

            // Fails fast when the manifest is missing, before any deserialization is attempted.
            if (string.IsNullOrWhiteSpace(manifestPath) || !directoryService.FileExists(manifestPath))
            {
                throw new
                    ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid manifest path: {0}.", manifestPath),
                                      nameof(manifestPath));
            }

            // Must be assigned before ExtractFilesFromManifest runs, because GetPaths builds every
            // path from this root.
            this._versionRootPath = directoryService.GetParentDirectory(manifestPath);
            // Besides returning the file list, this call sets Version, ApplicationId and
            // ConfigurationVersion as a side effect.
            this.Files = this.ExtractFilesFromManifest(
                manifestPath,
                subFolderToUnpack,
                unpackSubDirectories,
                directoryService,
                serializer);
        }

        public static FirmwareManifestEntityWrapper Load(string sourcePath, IDirectoryService? directoryService = null,
                                                         ISerializer<FirmwareManifestEntity>? serializer = null,
                                                         string? subFolderToUnpack = null,
                                                         bool unpackSubDirectories = true)
        {
            directoryService ??= DirectoryService.Common;
            serializer ??= new XmlSerializer<FirmwareManifestEntity>();

            var interfaceFolder = directoryService.FindParentDirectoryWithName(sourcePath, "interface");
            // For example, a source of "v1/interface/x.fwdef" yields
            // "v1/interface/../manifest.xml", which is the manifest sitting in "v1".
            var manifestPath = Path.Combine(interfaceFolder, "..", "manifest.xml");

            return new(manifestPath, directoryService, serializer, subFolderToUnpack, unpackSubDirectories);
        }

        public IEnumerable<string> FindFilesInFolderWithExtension(string folderPath, string extension)
        {
            string parentFolder = Path.Combine(this._versionRootPath, folderPath);

            // The prefix match on DirectoryName also includes files in nested subfolders of
            // folderPath. The extension must carry its leading dot, as FileInfo.Extension does,
            // e.g. ".hex".
            return this.Files.Where(file =>
                                        file.DirectoryName != null &&
                                        file.DirectoryName.StartsWith(parentFolder, StringComparison.OrdinalIgnoreCase) &&
                                        file.Extension.Equals(extension, StringComparison.OrdinalIgnoreCase)).Select(f => f.FullName);
        }

        public bool FileExists(string filepath)
        {
            // Expands a relative path against the current directory so that it compares equal to
            // the absolute paths in the list.
            var fullName = new FileInfo(filepath).FullName;

            return this.Files.Any(f => f.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase));
        }

        private FileInfo[] ExtractFilesFromManifest(
            string manifestPath,
            string? folderToScan,
            bool scanSubDirectories,
            IDirectoryService directoryService,
            ISerializer<FirmwareManifestEntity> serializer)
        {
            using (var manifestStream = directoryService.OpenReadFile(manifestPath))
            {
                var manifestEntity = serializer.Deserialize(manifestStream);

                this.Version = FirmwareVersion.Parse(manifestEntity.FirmwareVersion);
                // A manifest without an application id yields 0.
                this.ApplicationId = manifestEntity.SsiApplicationId ?? 0;
                this.ConfigurationVersion = FirmwareConfigurationVersion.Parse(manifestEntity.FirmwareConfigurationId);

                FirmwareFolderEntity? folder = manifestEntity.Folder;

                // Only the root folder's direct children are searched, and the first
                // case-insensitive name match is used; with no match, folder becomes null and the
                // result is empty.
                if (folderToScan != null)
                {
                    folder = folder?.SubFolders?.FirstOrDefault(f => f.Name.Equals(folderToScan, StringComparison.OrdinalIgnoreCase));
                }

                if (folder?.Files.Count > 0 || (scanSubDirectories && folder?.SubFolders.Count > 0))
                {
                    return GetPaths(folder, this._versionRootPath, scanSubDirectories).ToArray();
                }

                return Array.Empty<FileInfo>();
            }
        }

        /// <summary>
        /// Each path is parents + folder name + file name, so the root folder's own name appears
        /// under the version root. For example, root "fw" holding "a.bin" and a subfolder "cfg"
        /// holding "b.xml" gives "&lt;root&gt;/fw/a.bin" and "&lt;root&gt;/fw/cfg/b.xml".
        /// </summary>
        private static List<FileInfo> GetPaths(FirmwareFolderEntity? folder, string parents, bool scanSubDirectories)
        {
            var paths = new List<FileInfo>();

            if (folder?.Files != null && folder.Files.Count > 0)
            {
                paths.AddRange(folder.Files.Select(file => new FileInfo(Path.Combine(parents, folder.Name, file.Name))));
            }

            if (scanSubDirectories)
            {
                if (folder?.SubFolders != null && folder.SubFolders.Count > 0)
                {
                    // The longer prefix is applied only to the recursive calls; this folder's own
                    // files were already added with the shorter prefix.
                    parents = Path.Combine(parents, folder.Name);

                    foreach (FirmwareFolderEntity subFolder in folder.SubFolders)
                    {
                        paths.AddRange(GetPaths(subFolder, parents, true));
                    }
                }
            }

            return paths;
        }
    }
}
