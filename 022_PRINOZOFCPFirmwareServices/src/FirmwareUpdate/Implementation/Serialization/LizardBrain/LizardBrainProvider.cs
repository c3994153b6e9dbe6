/*
 * Finds the lizard brain that lists a given firmware version as a source. The collection file's
 * path is resolved to its encrypted form in the constructor, but the file is read only on the
 * first lookup and the collection is then reused. Each lookup returns a fresh LizardBrain built
 * from the first matching entity, the data directory and the caller's memory bank properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    /// <inheritdoc cref="ILizardBrainProvider"/>
    public class LizardBrainProvider : ILizardBrainProvider
    {
        /// <summary>
        /// Used when the constructor is not given another file name.
        /// </summary>
        public const string DefaultFileName = "SassiEdfData.xml";

        #region Member Variables

        private readonly string _dataDirectory;
        private readonly string _sassiFilepath;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<EdfLizardBrainCollectionEntity> _serializer;
        private EdfLizardBrainCollectionEntity _deserializedCollection;

        #endregion

        #region Construction

        /// <summary>
        /// dataDirectory must not be null or whitespace; the directory service and the XML
        /// serializer with encryption are defaulted when omitted.
        /// </summary>
        public LizardBrainProvider(string dataDirectory, string standaloneSsiFilename = null, IDirectoryService directoryService = null, ISerializer<EdfLizardBrainCollectionEntity> serializer = null)
        {
            _dataDirectory = dataDirectory.ThrowIfNullOrWhiteSpace(nameof(dataDirectory));
            _directoryService = directoryService ?? DirectoryService.Common;
            _serializer = serializer ?? new XmlSerializer<EdfLizardBrainCollectionEntity>().WithEncryption();

            // A caller-supplied file name replaces the default; it is joined to the same data
            // directory.
            _sassiFilepath = Path.Combine(dataDirectory, standaloneSsiFilename ?? DefaultFileName);

            // The encrypted path is resolved once here, so later lookups reuse it.
            _sassiFilepath = _directoryService.FindEncryptedFilePath(_sassiFilepath);
        }

        #endregion

        #region Properties

        private EdfLizardBrainCollectionEntity DeserializedCollection
        {
            get
            {
                // The first access deserializes the file, and later accesses return the stored
                // collection.
                return _deserializedCollection ?? (_deserializedCollection = _serializer.DeserializeFromFile(_sassiFilepath, _directoryService));
            }
        }

        #endregion
        #region ILizardBrainProvider Members

        /// <inheritdoc />
        public ILizardBrain GetCompatibleLizardBrainFor(FirmwareVersion sourceVersion, Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            sourceVersion.ThrowIfNull(nameof(sourceVersion));
            memoryBankProperties.ThrowIfNull(nameof(memoryBankProperties));

            // The first entity whose SourceVersions contains the version wins, so the file's order
            // decides between overlapping entries.
            var firstOrDefault = DeserializedCollection.LizardBrains.FirstOrDefault(lb => lb.SourceVersions.Contains(sourceVersion));
            
            if (firstOrDefault == null)
            {
                // An unlisted version is an error instead of a null result.
                throw new InvalidOperationException(FormattableString.Invariant($"No standalone firmware package is defined for firmware version {sourceVersion}."));
            }

            // Each call builds a new LizardBrain, so the image it caches is not shared with other
            // calls.
            return new LizardBrain(firstOrDefault, _dataDirectory, memoryBankProperties);
        }

        #endregion
    }
}
