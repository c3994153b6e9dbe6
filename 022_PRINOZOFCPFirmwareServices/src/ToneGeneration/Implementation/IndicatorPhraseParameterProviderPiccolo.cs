using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    /// <summary>
    /// Handles checking of, loading of, and validating voice indicator phrase file data over piccolo.
    /// </summary>
    public class IndicatorPhraseParameterProviderPiccolo : IndicatorPhraseParameterProviderBase, IIndicatorPhraseParameterProviderPiccolo
    {
        /// <summary>
        /// Voice phrase indices which must be loaded by supported devices.
        /// </summary>
        private static IReadOnlyList<int> PresetIndicatorSpeechIndicies = new List<int> { 0, 1, 2, 3 };

        /// <summary>
        /// The maximum total number of voice indicator phrases that can be written.
        /// </summary>
        private const int MaxPhrasesCount = 15;

        /// <summary>
        /// Minimum number of phrases that must be loaded by supported devices.
        /// </summary>
        private const int MinPhrasesCount = 4;

        /// <summary>
        /// AFS File ID to read / write voice indicator phrases.
        /// </summary>
        public const int VoiceIndicatorFileId = 22084;

        private readonly IPiccoloVoicePhraseLabelToIndexProvider _phraseLabelToIndexProvider;
        private readonly ICategorizedLogger _log;
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _piccoloCommandProcessor;
        private readonly IAfsCheckV1Command _afsCheckCommand;
        private readonly IAfsReadV1Command _afsReadFileCommand;
        private readonly IAfsWriteV1Command _afsWriteFileCommand;
        private readonly IAfsGetAttributesV1Command _afsGetFileAttributesCommand;

        [NeedsDependency]
        private readonly ILogicalParameterAccessAndConfiguration _logicalParameterAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndicatorPhraseParameterProviderPiccolo" /> class.
        /// </summary>
        /// <param name="afsCheck">The command to check the checksum of remote file data.</param>
        /// <param name="afsRead">The command to read data from a remote file.</param>
        /// <param name="afsWrite">The command to write data to a remote file.</param>
        /// <param name="afsGetAttributes">The command to read the attributes of a remote file.</param>
        /// <param name="indicatorPhraseParameterIdentifierProvider">Parameter allowing reading / writing phrase file data and metadata.</param>
        /// <param name="phraseGeneration"> The voice phrase generation.</param>
        /// <param name="log">The code logging component to use.</param>
        /// <param name="phraseToIndexMapOverride">A mapping of voice phrase names to indices on the device.</param>
        public IndicatorPhraseParameterProviderPiccolo(
            IAfsCheckV1Command afsCheck,
            IAfsReadV1Command afsRead,
            IAfsWriteV1Command afsWrite,
            IAfsGetAttributesV1Command afsGetAttributes,
            IIndicatorPhraseParameterIdentifierProvider indicatorPhraseParameterIdentifierProvider,
            VoicePhraseGeneration phraseGeneration,
            ICategorizedLogger log,
            IPiccoloVoicePhraseLabelToIndexProvider phraseToIndexMapOverride = null)
            : base(indicatorPhraseParameterIdentifierProvider, phraseGeneration)
        {
            _afsCheckCommand = afsCheck.ThrowIfNull(nameof(afsCheck));
            _afsReadFileCommand = afsRead.ThrowIfNull(nameof(afsRead));
            _afsWriteFileCommand = afsWrite.ThrowIfNull(nameof(afsWrite));
            _afsGetFileAttributesCommand = afsGetAttributes.ThrowIfNull(nameof(afsGetAttributes));
            _log = log.ThrowIfNull(nameof(log));
            // When no override is given, the default label-to-index mapping is used.
            _phraseLabelToIndexProvider = phraseToIndexMapOverride ?? new PiccoloVoicePhraseLabelToIndexProvider();
        }

        /// <inheritdoc/>
        public IReadOnlyDictionary<VoicePhraseMasterName, int> VoicePhraseIndices => _phraseLabelToIndexProvider.VoicePhraseIndices;

        private async Task<(IList<int> OffsetIntoVoiceIdentificationFile, IList<int> LengthList, IList<int> IDList)> ReadGlobalIndicatorPropertiesParametersAsync()
        {
            // Each parameter should yield a list indexed by slot. The casts below expect
            // List<int> values; any other type throws InvalidCastException.
            var values = await ParameterAccess.ReadValuesAsync(new[]
                {
                    IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier,
                    IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier,
                    IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier
                },
                verify: true)
                .ConfigureAwait(false);

            var offsetIntoVoiceIdentificationFile = (List<int>)values[IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier];
            var lengthList = (List<int>)values[IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier];
            var iDList = (List<int>)values[IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier];

            _log.Info($"{nameof(ReadGlobalIndicatorPropertiesParametersAsync)} - {IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier}: " +
                      $"{string.Join(",", iDList)}");
            _log.Info($"{nameof(ReadGlobalIndicatorPropertiesParametersAsync)} - {IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier}: " +
                      $"{string.Join(",", lengthList)}");
            _log.Info($"{nameof(ReadGlobalIndicatorPropertiesParametersAsync)} - {IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier}: " +
                      $"{string.Join(",", offsetIntoVoiceIdentificationFile)}");

            return (offsetIntoVoiceIdentificationFile, lengthList, iDList);
        }

        /// <inheritdoc/>
        public override async Task<(bool IsValid, IEnumerable<int> InvalidIndexes)> ValidatePhrasesAsync(
            IReadOnlyDictionary<int, IVoicePhrase> expectedPresetPhrases,
            IVoicePhrase expectedLowBatteryPhrase,
            IVoicePhrase expectedEmergencyManagementAlertSentPhrase,
            IVoicePhrase expectedEmergencyManagementAlertDeliveredPhrase,
            IVoicePhrase expectedEmergencyManagementAlertCanceledPhrase,
            IVoicePhrase emergencyManagementAlertFailurePhrase,
            IVoicePhrase volumeControlDefaultVolumePhrase,
            IVoicePhrase volumeControlMaximumVolumePhrase,
            IVoicePhrase volumeControlMinimumVolumePhrase,
            IVoicePhrase volumeControlLouderPhrase,
            IVoicePhrase volumeControlSofterPhrase,
            IVoicePhrase phoneLeftBehindPhrase)
        {
            var (offsetsIntoVoiceIndicatorFile, aidLengthList, _) = await ReadGlobalIndicatorPropertiesParametersAsync()
                .ConfigureAwait(false);

            var phrasesBySlotIndex = CreatePhrasesDictionary(
                expectedPresetPhrases,
                expectedLowBatteryPhrase,
                expectedEmergencyManagementAlertSentPhrase,
                expectedEmergencyManagementAlertDeliveredPhrase,
                expectedEmergencyManagementAlertCanceledPhrase,
                emergencyManagementAlertFailurePhrase,
                volumeControlDefaultVolumePhrase,
                volumeControlMaximumVolumePhrase,
                volumeControlMinimumVolumePhrase,
                volumeControlLouderPhrase,
                volumeControlSofterPhrase,
                phoneLeftBehindPhrase);

            var expectedChecksums = new List<int>();
            var checksumCommands = new List<IPiccoloCommand<ushort>>();

            //  Mapping between checksums and the phrase slot index. Each phrase slot index with a non
            //  zero size has a corresponding checksum command to execute and will map to a check sum command index.
            var checksumIndexToPhraseIndexMap = new Dictionary<int, int>();

            foreach (var indexToPhrase in phrasesBySlotIndex)
            {
                var phraseSlotIndex = indexToPhrase.Key;
                var phrase = indexToPhrase.Value;

                // On the first size mismatch this returns with only that slot index. Slots later
                // in the dictionary are not checked, and no checksum commands are sent.
                if (phrase.PhraseDataSizeInBytes != aidLengthList[phraseSlotIndex])
                {
                    _log.Info($"{nameof(ValidatePhrasesAsync)} - IndicatorID {phraseSlotIndex} has differing byte count." +
                                             $"\nActual: {aidLengthList[phraseSlotIndex]}" +
                                             $"\nExpected: {phrase.PhraseDataSizeInBytes}");
                    return (false, new List<int>() { phraseSlotIndex });
                }

                // This records which phrase slot each checksum position belongs to, so the device
                // responses, which arrive in command order, can be mapped back to slots.
                checksumIndexToPhraseIndexMap.Add(expectedChecksums.Count, phraseSlotIndex);
                expectedChecksums.Add(GenerateExpectedChecksum(phrase));
                var checksumCommand = _afsCheckCommand.CreateCommand(
                    VoiceIndicatorFileId,
                    FileTypeIds.VoiceData,
                    true,
                    (uint)offsetsIntoVoiceIndicatorFile[phraseSlotIndex],
                    (uint)phrase.PhraseDataSizeInBytes);

                checksumCommands.Add(checksumCommand);
            }

            // the responses have the same order as commands. So, we need to find mismatch checksums
            // to find the associated indexes in the original list.
            var checksumsMatch = (await _piccoloCommandProcessor
                                                    .ExecuteCommandsOfSameResponseTypeAsync(checksumCommands)
                                                    .ConfigureAwait(false))
                                                    .Zip(expectedChecksums, (deviceChecksum, expectedChecksum) => deviceChecksum == expectedChecksum);

            if (checksumsMatch.All(x => x))
            {
                _log.Info($"{nameof(ValidatePhrasesAsync)} - All checksums succeeded, voice phrase data is valid");
                return (PhrasesAreValid: true, InvalidPhraseIndices: null);
            }

            // Positions of false results are turned back into phrase slot indexes using the map
            // built in the loop.
            var invalidCheckSumIndexes = checksumsMatch.IndexesWhere(x => !x).Where(checksumIndexToPhraseIndexMap.ContainsKey)
                .Select(x => checksumIndexToPhraseIndexMap[x]);
            _log.Info($"{nameof(ValidatePhrasesAsync)} - Voice Phrase Data invalid for phrase index(s): " + string.Join(",", invalidCheckSumIndexes));
            return (PhrasesAreValid: false, InvalidPhraseIndices: invalidCheckSumIndexes);
        }

        private static int GenerateExpectedChecksum(IVoicePhrase phrase)
        {
            // The checksum is computed over PhraseDataSizeInBytes bytes, with any space beyond
            // PhraseData zero-filled. This matches the byte count the device is asked to check. If
            // PhraseData is longer than that size, Array.Copy throws.
            byte[] phraseData = new byte[phrase.PhraseDataSizeInBytes];
            Array.Copy(phrase.PhraseData.AsArray(), 0, phraseData, 0, phrase.PhraseData.Count);
            return PRINOZO.FCP.Protocols.ChecksumGenerator.Common.GenerateChecksum(phraseData);
        }

        /// <inheritdoc />
        public async Task<IReadOnlyDictionary<int, IVoicePhrase>> CheckForSpecificInvalidPhrasesAsync(IReadOnlyDictionary<int, IVoicePhrase> phrasesBySlotIndex)
        {
            phrasesBySlotIndex.ThrowIfNull(nameof(phrasesBySlotIndex));

            // An empty request returns an empty result without reading parameters or sending
            // commands.
            if (phrasesBySlotIndex.Count == 0)
            {
                return new Dictionary<int, IVoicePhrase>();
            }
            var ( invalidPhrases, _, _, _) = await InternalCheckForSpecificInvalidPhraseIdsAsync(phrasesBySlotIndex).ConfigureAwait(false);
            return invalidPhrases;
        }

        private async Task<(IReadOnlyDictionary<int, IVoicePhrase>, IList<int> offsetsIntoVoiceIndicatorFile, IList<int> aidLengthList, IList<int> idList)>
            InternalCheckForSpecificInvalidPhraseIdsAsync(IReadOnlyDictionary<int, IVoicePhrase> phrasesBySlotIndex)
        {
            var invalidPhrases = new Dictionary<int, IVoicePhrase>();

            var (offsetsIntoVoiceIndicatorFile, aidLengthList, ids) = await ReadGlobalIndicatorPropertiesParametersAsync()
                .ConfigureAwait(false);

            // All three lists are indexed by slot number, so they must have the same length.
            // Otherwise a slot's address, length and id could not be read together.
            if (offsetsIntoVoiceIndicatorFile.Count != aidLengthList.Count || offsetsIntoVoiceIndicatorFile.Count != ids.Count ||
                aidLengthList.Count != ids.Count)
            {
                _log.Error($"The lengths of the lists returned from reading {IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier}, " +
                           $"{IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier}, " +
                           $"{IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier}, do not match.");
                throw new InvalidOperationException(
                    $"The lengths of the lists returned from reading {IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier}, " +
                    $"{IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier}, " +
                    $"{IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier}, do not match.");
            }

            // Key is the phrase slot index
            var expectedChecksums = new List<int>();
            var checksumCommands = new Dictionary<int, IPiccoloCommand<ushort>>(phrasesBySlotIndex.Count);

            //  Build a mapping of the checksum command for each phrase slot index.
            foreach (var indexToPhrase in phrasesBySlotIndex)
            {
                var phraseSlotIndex = indexToPhrase.Key;
                var phrase = indexToPhrase.Value;

                // If the byte count of the phrases does not match what is on the device, then the phrase
                // is invalid. Adding it here to the and skipping out on checksum validation.
                // If the slot has no phrases, the length parameter will be 0 and the size of the phrase will never be 0.
                if (phrase.PhraseDataSizeInBytes != aidLengthList[phraseSlotIndex])
                {
                    invalidPhrases.Add(indexToPhrase.Key, indexToPhrase.Value);
                    continue;
                }

                expectedChecksums.Add(GenerateExpectedChecksum(phrase));
                var checksumCommand = _afsCheckCommand.CreateCommand(
                    VoiceIndicatorFileId,
                    FileTypeIds.VoiceData,
                    true,
                    (uint)offsetsIntoVoiceIndicatorFile[phraseSlotIndex],
                    (uint)phrase.PhraseDataSizeInBytes);

                checksumCommands.Add(indexToPhrase.Key, checksumCommand);
            }

            // the responses have the same order as commands. So, we need to zip the responses with the commands and then
            // find the checksums that did not match. We then loop through these commands and find the phrase associated
            // with these commands.
            var checksumsMatch = (await _piccoloCommandProcessor
                                        .ExecuteCommandsOfSameResponseTypeAsync(checksumCommands.Values)
                                        .ConfigureAwait(false)).Zip(expectedChecksums, (deviceChecksum, expectedChecksum) => deviceChecksum == expectedChecksum)
                                        .ToList();

            // Position x in checksumsMatch belongs to the x-th entry of checksumCommands. Both
            // checksumCommands and expectedChecksums were filled in the same loop, and only for
            // slots whose size matched.
            for (var x = 0; x < checksumsMatch.Count; ++x)
            {
                if (!checksumsMatch[x])
                {
                    // A slot whose size already differed was added to invalidPhrases before any
                    // checksum was made. It has no command here, so it cannot be added twice.
                    var phraseSlotIndex = checksumCommands.ElementAt(x).Key;
                    invalidPhrases.Add(phraseSlotIndex, phrasesBySlotIndex[phraseSlotIndex]);
                }
            }

            return (invalidPhrases, offsetsIntoVoiceIndicatorFile, aidLengthList, ids);
        }

        /// <inheritdoc/>
        protected override async Task WritePhrasesAsync(Dictionary<int, IVoicePhrase> indexToPhrase, bool commitWrites = true)
        {
            var (addressList, lengthList, idList) = await ReadGlobalIndicatorPropertiesParametersAsync()
                .ConfigureAwait(false);

            IDictionary<int, IReadOnlyList<byte>> dataFromDevice = null;

            // Some devices only report global indicator properties parameters for the indicators it has loaded.
            // In that case, the missing indices might still be present on the device. Since the device only allows a single
            // load call when updating its phrases, those indexes need to reside in the same memory block as the ones we are
            // updating. So we need to retrieve them from the device to preserve them in the single load call.
            var presetPhrasesNotProvidedForLoadIndices = PresetIndicatorSpeechIndicies.Where(x => !indexToPhrase.ContainsKey(x));
            // The read-back below runs only for batch loads, which start at offset 0 and rewrite
            // the whole preset area. A preset slot the caller did not supply would otherwise be
            // overwritten, so its current bytes are fetched first. Each read spans from this
            // slot's address to the next slot's address, which needs addressList to hold index +
            // 1. For presets 0 to 3 that is index 4 at most.
            if (indexToPhrase.Count >= MinPhrasesCount && presetPhrasesNotProvidedForLoadIndices.Any())
            {
                dataFromDevice = new Dictionary<int, IReadOnlyList<byte>>();
                foreach (var index in presetPhrasesNotProvidedForLoadIndices)
                {
                    dataFromDevice.Add(
                        index,
                        await _afsReadFileCommand.ReadAsync(
                            VoiceIndicatorFileId,
                            FileTypeIds.VoiceData,
                            true,
                            (uint)addressList[index],
                            (uint)(addressList[index + 1] - addressList[index])).ConfigureAwait(false));
                }
            }

            var afsAttributes = await _afsGetFileAttributesCommand.GetAttributesAsync(VoiceIndicatorFileId, FileTypeIds.VoiceData, true).ConfigureAwait(false);
            // GetDataToLoadPhrases changes addressList, idList and lengthList in place. The same
            // list instances are written back as parameters below, so the file write and the
            // parameter write describe the same layout. The file length reported by the device is
            // passed as the upper bound on the total bytes.
            var (dataOffset, dataToLoad) = GetDataToLoadPhrases(indexToPhrase, addressList, idList, lengthList, afsAttributes.FileLength, dataFromDevice, MaxBlockSizeOfMemoryPhrase);

            _log.Info($"{nameof(WritePhrasesAsync)} - Executing AFS write to VoiceData");
            _log.Info($"{nameof(WritePhrasesAsync)} - DataOffset: {dataOffset}");
            _log.Info($"{nameof(WritePhrasesAsync)} - Data Length: {dataToLoad.Length}");
            _log.Info($"{nameof(WritePhrasesAsync)} - {IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier}: {string.Join(",", idList)}");
            _log.Info($"{nameof(WritePhrasesAsync)} - {IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier}: " +
                      $"{string.Join(",", lengthList)}");
            _log.Info($"{nameof(WritePhrasesAsync)} - {IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier}: " +
                      $"{string.Join(",", addressList)}");

            // The voice file data is written before the address, length and id parameters are
            // updated.
            await _afsWriteFileCommand.WriteAsync(
                VoiceIndicatorFileId,
                FileTypeIds.VoiceData,
                true,
                (uint)dataOffset,
                dataToLoad).ConfigureAwait(false);

            var valuesToWrite = new DigitalInstrumentValues
            {
                { IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier, lengthList },
                { IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier, idList },
                { IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier, addressList }
            };

            ParameterAccess.WriteValues(valuesToWrite);
            // When commitWrites is false, the written values are not committed by this method.
            if (commitWrites)
            {
                await ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public async Task WriteSpecificPhrasesAsync(IReadOnlyDictionary<int, IVoicePhrase> phrasesBySlotIndex)
        {
            var logicalFirmwareMetadata =
                _logicalParameterAccess.Configuration.FirmwareMetadataProvider.GetFirmwareMetadata(
                    _logicalParameterAccess.Configuration.LogicalParameterInterfaceVersion);
            // slotCount is the element count taken from firmware metadata. It sets the highest
            // slot index allowed and the limit of the forward scan.
            var slotCount = logicalFirmwareMetadata.Contexts.Single(x => x.Id == 49)
                .Groups[47].Parameters[316].ElementCount;

            var (mismatchedPhrases, offsetsIntoVoiceIndicatorFile, aidLengthList, ids) = await InternalCheckForSpecificInvalidPhraseIdsAsync(phrasesBySlotIndex)
                .ConfigureAwait(false);

            await _afsGetFileAttributesCommand.GetAttributesAsync(VoiceIndicatorFileId, FileTypeIds.VoiceData, true).ConfigureAwait(false);

            // Build Write Commands
            var writeCommands = new List<IPiccoloCommand<INullResponse>>(mismatchedPhrases.Count);
            // The piccolo device does not report offset values for phrases that have not been set, i.e. 0.
            // In order to support partial loading of phrases, this offset needs to be set manually. It is only set if the
            // device has reported 0.
            var aMissingValueHasBeenSet = false;

            foreach (var idxToPhraseMap in mismatchedPhrases)
            {
                var index = idxToPhraseMap.Key;
                // Slot indexes outside 0 to slotCount - 1 throw before anything is written.
                index.ThrowIfOutOfBounds(nameof(phrasesBySlotIndex), 0, slotCount - 1);
                // A phrase bigger than one memory block would spill into the next slot, so it is
                // rejected.
                if (idxToPhraseMap.Value.PhraseDataSizeInBytes > MaxBlockSizeOfMemoryPhrase)
                {
                    _log.Error($"Phrase ID {idxToPhraseMap.Value.PhraseIdentifier} exceeded the maximum block of " +
                               $"{MaxBlockSizeOfMemoryPhrase} with a size of {idxToPhraseMap.Value.PhraseDataSizeInBytes}");
                    throw new InvalidOperationException($"Phrase ID {idxToPhraseMap.Value.PhraseIdentifier} " +
                                                        $"exceeded the maximum block of {MaxBlockSizeOfMemoryPhrase} " +
                                               $"with a size of {idxToPhraseMap.Value.PhraseDataSizeInBytes}");
                }

                var offsetIntoVoiceIndicatorFile = 0;

                // Slot 0 always starts at offset 0. A higher slot the device reports as 0 has no
                // address yet.
                if (index > 0)
                {
                    // The phrase offsets is 0 if no phrase exists for an lower index. It needs to be set if a higher index phrase exists or is being loaded
                    offsetIntoVoiceIndicatorFile = offsetsIntoVoiceIndicatorFile[index];
                    if (offsetIntoVoiceIndicatorFile == 0)
                    {
                        // The missing offset is derived from the fixed block size. For example,
                        // slot 3 reporting 0 is placed at 3 × MaxBlockSizeOfMemoryPhrase, the
                        // position it would have if every lower slot held one full block.
                        offsetIntoVoiceIndicatorFile = index * MaxBlockSizeOfMemoryPhrase;
                        offsetsIntoVoiceIndicatorFile[index] = offsetIntoVoiceIndicatorFile;
                        aMissingValueHasBeenSet = true;
                    }
                }

                // The last slot has no following slot, so it is not checked for overlap.
                if (index < slotCount - 1)
                {
                    // If the next highest index is not at a memory block away from this phrase slot, data corruption will occur.
                    // Calculate the phrase slot size by finding the offset of next highest phrase slot with a mapped phrase.
                    // If this is the highest phrase slot, then we know the data will fit on the device. Devices will always start
                    // at the lowest index, if there is a higher index, it cannot be empty.
                    var nextIndexToCheck = index;
                    var nextPhraseSlotOffset = 0;
                    // This scans upward past slots whose offset is 0 to the nearest higher slot
                    // that has an address. If every higher slot is 0, nextPhraseSlotOffset stays 0
                    // and the overlap check below does not apply.
                    do
                    {
                        nextPhraseSlotOffset = offsetsIntoVoiceIndicatorFile[++nextIndexToCheck];
                    }
                    while ((nextPhraseSlotOffset == 0) && (nextIndexToCheck < slotCount - 1));

                    // A full block of MaxBlockSizeOfMemoryPhrase bytes is always written, whatever
                    // the phrase length. The gap to the next used slot must therefore hold a whole
                    // block, not just the phrase.
                    if (nextPhraseSlotOffset > 0 && (nextPhraseSlotOffset - offsetIntoVoiceIndicatorFile) < MaxBlockSizeOfMemoryPhrase)
                    {
                        _log.Error($"Phrase slot index {index} on the device would extend into the next phrase slot, which starts at offset " +
                            $"{nextPhraseSlotOffset}, if a phrase of length {idxToPhraseMap.Value.PhraseDataSizeInBytes} was written starting at offset {offsetIntoVoiceIndicatorFile}.");
                        throw new InvalidOperationException($"Phrase slot index {index} on the device would extend into the next phrase slot, which starts at offset " +
                            $"{nextPhraseSlotOffset}, if a phrase of length {idxToPhraseMap.Value.PhraseDataSizeInBytes} was written starting at offset {offsetIntoVoiceIndicatorFile}.");
                    }
                }

                // The phrase is copied into a zero-filled block of full size. Any bytes left in
                // the slot from a longer earlier phrase are overwritten with zeros. If
                // PhraseDataSizeInBytes is larger than the data supplied, Array.Copy throws.
                var data = new byte[MaxBlockSizeOfMemoryPhrase];
                Array.Copy(idxToPhraseMap.Value.PhraseData.AsArray(idxToPhraseMap.Value.PhraseData.Count), 0, data, 0, idxToPhraseMap.Value.PhraseDataSizeInBytes);

                var writeCommand = _afsWriteFileCommand.CreateCommand(
                        VoiceIndicatorFileId,
                        FileTypeIds.VoiceData,
                        true,
                        (uint)offsetIntoVoiceIndicatorFile,
                        data);

                writeCommands.Add(writeCommand);

                // Only the slots being written get a new length and id. All other entries keep the
                // values read from the device.
                aidLengthList[index] = idxToPhraseMap.Value.PhraseDataSizeInBytes;
                ids[index] = idxToPhraseMap.Value.PhraseIdentifier;
            }

            // If every requested phrase already matched the device, nothing is written and no
            // parameters change.
            if (writeCommands.Count > 0)
            {
                var valuesToWrite = new DigitalInstrumentValues
                {
                    { IndicatorPhraseParameterIdentifierProvider.IndicatorLengthParameterIdentifier, aidLengthList },
                    { IndicatorPhraseParameterIdentifierProvider.IndicatorIdParameterIdentifier, ids }
                };

                // The address parameter is written only when at least one offset was derived
                // above. Otherwise the device's own addresses stay as they are.
                if (aMissingValueHasBeenSet)
                {
                    valuesToWrite[IndicatorPhraseParameterIdentifierProvider.IndicatorAddressParameterIdentifier] = offsetsIntoVoiceIndicatorFile;
                }

                // The length, id and address parameters are committed before the queued file
                // writes are sent to the device.
                _logicalParameterAccess.WriteValues(valuesToWrite);
                await _logicalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

                await _piccoloCommandProcessor.ExecuteCommandsOfSameResponseTypeAsync(writeCommands).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Get the offset into the data to load onto the device and the length of the data to load.
        /// </summary>
        /// <param name="index"> Index of phrase to load </param>
        /// <param name="phrase"> Phrase to load data for </param>
        /// <param name="addressList"> list of addresses of every phrase </param>
        /// <param name="maxLength"> Maximum length of all phrases stored</param>
        /// <returns> A tuple containing the following items to load a phrase { dataOffset, dataSize, phraseID, dataToLoad } </returns>
        private static (int dataOffset, int dataSize, int phraseID, byte[] dataToLoad) GetDataToLoadForSinglePhrase(
            int index,
            IVoicePhrase phrase,
            IList<int> addressList,
            uint maxLength)
        {
            // Only preset slots can be loaded on their own. Other slots go through the batch path
            // only.
            if (!PresetIndicatorSpeechIndicies.Contains(index))
            {
                throw new ArgumentException(
                    FormattableString.Invariant(
                        $"Attempt to update single phrase with index {index}. Only phrases with indexes 0, 1, 2, 3 can be updated as single phrase."),
                    nameof(index));
            }

            // For the last listed slot, or when the next slot has no address, the limit is the
            // rest of the file from this slot's address. Otherwise the limit is the gap to the next slot's address. For
            // example, addresses 0 and 400 allow slot 0 up to 400 bytes.
            var hasNextSlotAddress = !(addressList.Count == index + 1 || addressList[index + 1] == 0);
            var phraseBlockSize = !hasNextSlotAddress
                                    ? (int)maxLength - addressList[index]
                                    : addressList[index + 1] - addressList[index];
            var phraseSize = phrase.PhraseData.Count;

            if (phraseSize > phraseBlockSize)
            {
                throw new InvalidDataException(
                    FormattableString.Invariant($"Attempt to load invalid phrase with index {index}. Phrase has length {phraseSize}. Max allowed length is {phraseBlockSize}."));
            }

            // When the next slot has an address, the buffer spans exactly up to it and is zero-filled past the
            // phrase. The write clears leftovers from an earlier, longer phrase without touching
            // the next slot. Otherwise the buffer holds just the phrase.
            var data = new byte[hasNextSlotAddress ? phraseBlockSize : phraseSize];
            Array.Copy(phrase.PhraseData.AsArray(), 0, data, 0, phrase.PhraseData.Count);

            // The write starts at the slot's existing address, so the address list is left
            // unchanged on this path.
            return (addressList[index], phrase.PhraseDataSizeInBytes, phrase.PhraseIdentifier, data);
        }

        /// <summary>
        /// Get the size of the data to load and the data to load for 1 phrase when loading in a batch.
        /// </summary>
        /// <param name="index"> Index of phrase to load </param>
        /// <param name="phrase"> Phrase to load data for </param>
        /// <returns> A tuple containing the following items to load a phrase { phraseSize, phraseID, dataToLoad } </returns>
        private static (int phraseSize, int phraseID, byte[] dataToLoad) GetDataToLoadForOnePhraseInBatch(
            int index,
            IVoicePhrase phrase,
            int maximumPhraseLengthInBytes)
        {
            var phraseData = phrase.PhraseData.AsArray();
            var phraseMemoryBlock = new byte[maximumPhraseLengthInBytes];
            // Data longer than one block is cut to the block size. The length recorded for the
            // slot is the cut length.
            var phraseSize = phraseData.Length > maximumPhraseLengthInBytes ? maximumPhraseLengthInBytes : phraseData.Length;

            Array.Copy(phraseData, 0, phraseMemoryBlock, 0, phraseSize);

            return (phraseSize, phrase.PhraseIdentifier, phraseMemoryBlock);
        }

        private static byte[] GetDataToLoadBatchOfPhrases(
            Dictionary<int, IVoicePhrase> indexToPhrase,
            IList<int> addressList,
            IList<int> idList,
            IList<int> lengthList,
            uint maxLength,
            IDictionary<int, IReadOnlyList<byte>> presetRelatedDataFromDevice,
            int maximumPhraseLengthInBytes)
        {
            var allIndexes = indexToPhrase.Keys;
            // Every index must lie in 0 to MaxPhrasesCount - 1. The batch path is reached only
            // with at least MinPhrasesCount phrases, so Min and Max always have keys to work on.
            if (allIndexes.Min() < 0 || allIndexes.Max() >= MaxPhrasesCount)
            {
                throw new ArgumentException(
                    FormattableString.Invariant($"Phrases with indexes {string.Join(",", allIndexes.Select(x => x.ToString(CultureInfo.InvariantCulture)))} cannot be updated. All indexes should be not less than 0 and not greater than 7."),
                    nameof(indexToPhrase));
            }

            var data = new List<byte>();

            // Loop trough every phrase slot
            for (int phraseSlot = 0; phraseSlot < MaxPhrasesCount; phraseSlot++)
            {
                // Add an empty phrase block, if a phrase does not have a corresponding VoiceIndex.
                // for preset related phrase slots 0, 1, 2, 3, load the device provided phrase. If the device does not provide one, throw an exception.
                // for event related phrase slots 4 through 14, nothing is added unless a phrase is provided.
                if (PresetIndicatorSpeechIndicies.Contains(phraseSlot) && !indexToPhrase.ContainsKey(phraseSlot))
                {
                    // A preset slot not supplied by the caller must have bytes read back from the
                    // device. Its id and length entries are not changed.
                    if (presetRelatedDataFromDevice.ContainsKey(phraseSlot))
                    {
                        var emptyData = new byte[maximumPhraseLengthInBytes];
                        Array.Copy(presetRelatedDataFromDevice[phraseSlot].ToArray(), emptyData, presetRelatedDataFromDevice[phraseSlot].Count);
                        // The preserved preset may move to a new address if the layout before it
                        // changed.
                        addressList[phraseSlot] = data.Count;
                        data.AddRange(emptyData);
                        continue;
                    }
                    else
                    {
                        // Preset phrases cannot be empty. An error is raised if they are.
                        throw new ArgumentException(
                            FormattableString.Invariant($"Phrases with indexes {string.Join(",", indexToPhrase.Keys.Select(x => x.ToString(CultureInfo.InvariantCulture)))} cannot be updated. 4 optional phrases with indexes 0-3 and 4 required phrases with indexes 4-7 can be used here."),
                            nameof(indexToPhrase));
                    }
                }
                else if (indexToPhrase.ContainsKey(phraseSlot))
                {
                    var (dataSize, phraseId, dataToLoad) = GetDataToLoadForOnePhraseInBatch(phraseSlot, indexToPhrase[phraseSlot], maximumPhraseLengthInBytes);
                    addressList[phraseSlot] = data.Count;
                    idList[phraseSlot] = phraseId;
                    lengthList[phraseSlot] = dataSize;
                    data.AddRange(dataToLoad);
                }
            }

            // The whole packed image must fit within the file length the device reported.
            if (data.Count > maxLength)
            {
                throw new InvalidDataException(
                    FormattableString.Invariant($"Phrases have {data.Count} bytes when max length in bytes is {maxLength}."));
            }

            return data.ToArray();
        }

        private static (int dataOffset, byte[] dataToLoad) GetDataToLoadPhrases(
            Dictionary<int, IVoicePhrase> indexToPhrase,
            IList<int> addressList,
            IList<int> idList,
            IList<int> lengthList,
            uint maxLength,
            IDictionary<int, IReadOnlyList<byte>> presetRelatedDataFromDevice,
            int maximumPhraseLengthInBytes)
        {
            // A single phrase is written in place at its existing address. Two or three phrases,
            // or more than MaxPhrasesCount, are rejected.
            if (indexToPhrase.Count == 1)
            {
                // Only one phrase exists.
                var index = indexToPhrase.Keys.First();
                var dataToLoad = GetDataToLoadForSinglePhrase(index, indexToPhrase[index], addressList, maxLength);
                idList[index] = dataToLoad.phraseID;
                lengthList[index] = dataToLoad.dataSize;
                return (dataToLoad.dataOffset, dataToLoad.dataToLoad);
            }
            else if (indexToPhrase.Count <= MaxPhrasesCount && indexToPhrase.Count >= MinPhrasesCount)
            {
                // Batch loading with max phrase count allowed and min 4.
                return (0, GetDataToLoadBatchOfPhrases(indexToPhrase, addressList, idList, lengthList, maxLength, presetRelatedDataFromDevice, maximumPhraseLengthInBytes));
            }
            else
            {
                throw new ArgumentException(FormattableString.Invariant(
                    $"Phrases with indexes {string.Join(",", indexToPhrase.Keys.Select(x => x.ToString(CultureInfo.InvariantCulture)))} cannot be updated. Only single phrase with index 0-3 or 4 optional phrases with indexes 0-3 with 4 required phrases with indexes 4-7 can be updated."),
                    nameof(indexToPhrase));
            }
        }
    }
}
