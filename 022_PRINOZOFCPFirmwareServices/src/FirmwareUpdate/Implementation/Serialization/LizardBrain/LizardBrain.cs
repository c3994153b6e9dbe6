/*
 * Wraps one deserialized lizard brain entity and builds its firmware image from data files on
 * demand. The constructor only stores its arguments, and no file is read until Image is first
 * used. Image chooses the DE or EDF loader from the first file's extension, caches the result and
 * stamps the boot address as its entry point. WordCount is derived from the image's EEPROM
 * segments, so reading it also loads the image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYNORIA.FenleRel;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.DecryptionModule;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain;
using PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Edf;
using Nito.AsyncEx;
using IObjectFile = PRINOZO.Common.Parameters.MemoryModel.IObjectFile;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.LizardBrain
{
    /// <inheritdoc cref="ILizardBrain"/>
    public class LizardBrain : ILizardBrain
    {
        #region Member Variables

        /// <summary>
        /// Source for the start and boot addresses, the file list and the configuration version.
        /// </summary>
        private readonly EdfLizardBrainEntity _lizardBrainEntity;
        private readonly string _dataDirectory;
        /// <summary>
        /// Keyed by memory bank; the EEPROM entry's word size converts byte addresses to word
        /// addresses.
        /// </summary>
        private readonly Dictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;

        /// <summary>
        /// Cached image; it stays null until the first Image access and is then reused.
        /// </summary>
        private ObjectFile _dspImage;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a <see cref="LizardBrain"/> from a deserialized specification.
        /// </summary>
        /// <param name="deserializedLizardBrain">The deserialized specification.</param>
        /// <param name="dataDirectory">The directory of the file system with lizard brain file data.</param>
        /// <param name="memoryBankProperties">The properties of the memory banks.</param>
        public LizardBrain(EdfLizardBrainEntity deserializedLizardBrain, string dataDirectory, Dictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            // Null arguments throw here, so later members can use the fields without checks.
            _dataDirectory = dataDirectory.ThrowIfNull(nameof(dataDirectory));
            _memoryBankProperties = memoryBankProperties.ThrowIfNull(nameof(memoryBankProperties));

            _lizardBrainEntity = deserializedLizardBrain.ThrowIfNull(nameof(deserializedLizardBrain));
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public uint StartWordAddress => _lizardBrainEntity.StartWordAddress;

        /// <inheritdoc />
        public uint WordCount => EndWordAddress - _lizardBrainEntity.StartWordAddress;

        /// <inheritdoc />
        public bool RequiresAdcThreshCalculation => _lizardBrainEntity.RequiresAdcThreshCalculation;

        /// <inheritdoc />
        public IObjectFile Image
        {
            // The first call does file IO and parsing; later calls return the cached object.
            get
            {
                if (_dspImage == null)
                {
                    // Only the first file's extension is read, so all files in the entity are
                    // treated as the same format.
                    switch (FirmwareFileFormat)
                    {
                        case FileFormat.DE:
                            _dspImage = LoadDeFiles();
                            break;
                        case FileFormat.EDF:
                            _dspImage = LoadEdfFiles();
                            break;
                        default:
                            throw new InvalidOperationException("Unhandled standalone firmware image file type");
                    }
                }
                // Set on every access, including cached ones, so the entry point always reflects
                // the entity's boot address.
                _dspImage.EntryPoint = _lizardBrainEntity.BootWordAddress;
                return _dspImage;
            }
        }

        #region Not For Xml

        /// <summary>
        /// Available formats for the firmware data.
        /// </summary>
        private enum FileFormat
        {
            DE,
            EDF
        }

        /// <summary>
        /// Gets the firmware data file format.
        /// </summary>
        private FileFormat FirmwareFileFormat
        {
            get
            {
                // All firmware data files will be the same type
                string filename = _lizardBrainEntity.Files[0].Path;
                try
                {
                    // The extension's dot is dropped and the rest uppercased to match the enum, so
                    // "image.edf" gives ".edf", then "edf", then "EDF", then FileFormat.EDF. A
                    // file with no extension makes Substring throw, and that error is rewrapped
                    // below.
                    string fileExtension = Path.GetExtension(filename).Substring(1);
                    return (FileFormat)Enum.Parse(typeof(FileFormat), fileExtension.ToUpperInvariant());
                }
                catch (Exception x)
                {
                    // Any parse failure surfaces as InvalidOperationException naming the file,
                    // with the original error kept as the inner exception.
                    throw new InvalidOperationException($"Unrecognized standalone firmware image file extension:{Environment.NewLine}{filename}", x);
                }
            }
        }

        private uint EndWordAddress
        {
            get
            {
                // Takes the largest EEPROM segment end byte and divides it by the word size with
                // integer division: an end byte of 0x2000 with 2-byte words gives 0x1000, and a
                // start of 0x100 then gives a WordCount of 0xF00. With no EEPROM segments, Max
                // throws.
                return ((IDeviceImage)Image).BufferSegmentsFor(MemoryIdentifier.Eeprom).Max(
                    segment => (uint)segment.Location.EndByte) / _memoryBankProperties[MemoryIdentifier.Eeprom].WordSizeInBytes;
            }
        }

        #endregion

        #endregion
        #region ILizardBrain Members

        /// <inheritdoc />
        public FirmwareConfigurationVersion FirmwareConfigurationVersion => FirmwareConfigurationVersion.Parse(_lizardBrainEntity.FirmwareConfigurationVersion);

        #endregion

        #region Methods

        /// <summary>
        /// Joins the relative path to the data directory and resolves the encrypted file's path
        /// through the common directory service.
        /// </summary>
        private string DataPath(string relativePath)
        {
            var path = Path.Combine(_dataDirectory, relativePath);

            return Common.Serialization.DirectoryServiceExtensions.FindEncryptedFilePath(PRINOZO.Common.Serialization.DirectoryService.Common, path);
        }

        private ObjectFile LoadDeFiles()
        {
            // The image is built empty from the bank properties and receives only an EEPROM
            // segment collection.
            var deFileSetImage = new ObjectFile(_memoryBankProperties);
            // If any file needs the decryption module, the whole collection uses the decryptable
            // type, which then holds both kinds of segment.
            var eepromSegments = _lizardBrainEntity.Files.Any(x => x.RequiresDecryptionModule)
                ? (BufferSegmentCollection)new DecryptableBufferSegmentCollection()
                : new BufferSegmentCollection();

            foreach (var fileEntity in _lizardBrainEntity.Files)
            {
                // The whole DE file is parsed once into a byte array, and each of its segments is
                // sliced from it.
                var fileContents = DeFile.ParseFile(DataPath(fileEntity.Path));

                foreach (var segment in fileEntity.DeSegments)
                {
                    var dataArray = new byte[segment.SourceByteCount];
                    // Copies SourceByteCount bytes starting at SourceByteAddress; a range past the
                    // end of the file's data makes Array.Copy throw.
                    Array.Copy(fileContents, segment.SourceByteAddress, dataArray, 0, dataArray.Length);

                    if (fileEntity.RequiresDecryptionModule)
                    {
                        // A decryptable segment also receives DestinationByteCount, which is kept
                        // separately from the length of the source bytes.
                        eepromSegments.Add(new DecryptableBufferSegment(segment.DestinationByteAddress, dataArray,
                                                                        segment.DestinationByteCount));
                    }
                    else
                    {
                        eepromSegments.Add(new BufferSegment(segment.DestinationByteAddress, dataArray, false));
                    }
                }
            }

            // The assembled segments replace the image's EEPROM contents in one call.
            deFileSetImage.ReplaceBufferSegments(MemoryIdentifier.Eeprom, eepromSegments);
            return deFileSetImage;
        }

        private ObjectFile LoadEdfFiles()
        {
            var objectImage = new ObjectFile(_memoryBankProperties);

            foreach (var fileEntity in _lizardBrainEntity.Files)
            {
                // Each EDF file is loaded with the same bank properties and merged into the single
                // object image in file-list order.
                objectImage.Add(EdfFile.LoadFromFile(DataPath(fileEntity.Path), _memoryBankProperties));
            }

            return objectImage;
        }
        #endregion
    }
}
