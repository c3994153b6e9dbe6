/*
 * Loads the style-to-circuit-code map from a fixed file name in the given asset directory. Missing
 * dependencies default to the common directory service and a YAX serializer with encryption. Load
 * checks that the file exists, switches to the encrypted file's path, deserializes it and copies
 * the styles into a FwiStyleToProductCircuitCodeMap.
 */
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiStyleToCircuitCodeMap
{
    /// <inheritdoc cref="IFwiStyleToCircuitCodeMapDataProvider"/>
    public class FwiStyleToCircuitCodeMapDataProvider : IFwiStyleToCircuitCodeMapDataProvider
    {
        #region Member Variables

        private const string _defaultFileName = "FwiStyleToCircuitCodeMap.xml";

        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<FwiStyleToCircuitCodeMapEntity> _serializer;

        #endregion

        #region Construction

        /// <summary>
        /// Both parameters are optional, so tests can inject substitutes while normal callers get
        /// the defaults.
        /// </summary>
        public FwiStyleToCircuitCodeMapDataProvider(ISerializer<FwiStyleToCircuitCodeMapEntity> serializer = null, IDirectoryService directoryService = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
            _serializer = serializer ?? new YaxSerializer<FwiStyleToCircuitCodeMapEntity>().WithEncryption();
        }

        #endregion
        #region IFwiStyleToCircuitCodeMapDataProvider Members

        /// <inheritdoc />
        public IFwiStyleToProductCircuitCodeMap Load(string globalFirmwareUpdateAssetDataDirectory)
        {
            // The file name is fixed; only the directory changes between calls.
            var filepath = Path.Combine(globalFirmwareUpdateAssetDataDirectory, _defaultFileName);

            // The existence check accepts the encrypted form too; a false return throws.
            if (!_directoryService.FileExists(filepath, checkEncryptedVersion: true))
            {
                throw new FileNotFoundException("Unable to find style to circuit code mapping file.", filepath);
            }

            // The directory service resolves the encrypted file's path, and that path is the one
            // handed to the serializer.
            filepath = _directoryService.FindEncryptedFilePath(filepath);
            var styleCodeMap = _serializer.DeserializeFromFile(filepath, _directoryService);

            // A null style list from the file becomes an empty list, so callers can enumerate
            // FwiStyles without a null check.
            return new FwiStyleToProductCircuitCodeMap
            {
                FwiStyles = styleCodeMap.FwiStyles ?? new List<FwiStyle>()
            };
        }

        #endregion
    }
}
