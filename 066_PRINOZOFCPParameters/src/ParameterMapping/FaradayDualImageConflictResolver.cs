namespace PRINOZO.FCP.Parameters.ParameterMapping
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using global::PRINOZO.Common.ComponentFramework.Data;
    using global::PRINOZO.Common.Extensions.System;
    using global::PRINOZO.Common.Logging;
    using global::PRINOZO.Common.Parameters.MemoryModel;
    using global::PRINOZO.Common.Parameters.MemoryModel.Entity;
    using global::PRINOZO.Common.Parameters.PhysicalDefinitions;
    using global::PRINOZO.FCP.Protocols;

    /// <summary>
    ///     Resolves parameter name conflicts caused by the FCP's handling of dual image parameter sections
    /// </summary>
    public class FaradayDualImageConflictResolver : DualImageConflictResolverBase
    {
        private const string BankName = "BLE_RAM";
        private const string BleRamNvmInformationBlockName = "BLE_RAM_NVMInformation";
        private const string ActiveBleApplicationImageParameterName = "BLE_In_Use_Image";
        private const string ActiveBleParameterSectionParameterName = "BLE_In_Use_Parameters";

        private ParameterKey _activeBleApplicationImageParameterKey;
        private ParameterKey _activeBleParameterSectionParameterKey;
        private ParameterDefinition<int> _activeBleApplicationImageParameterDefinition;
        private ParameterDefinition<int> _activeBleParameterSectionParameterDefinition;

        /// <summary>
        /// Blocks listed here take the application image number; every other dual-image block takes
        /// the parameter section number.
        /// </summary>
        private readonly string[] _bleApplicationImageBlocks = { "BLE_NVM_Image1_BootRecord", "BLE_NVM_Image2_BootRecord" };

        /// <summary>
        ///     Determines whether the resolver is applicable to the current device, and only executes resolution logic if this
        ///     is true.
        /// </summary>
        private bool _isApplicableToCurrentDevice = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="FaradayDualImageConflictResolver"/> class.
        /// </summary>
        /// <param name="protocol">Protocol through which device parameters are communicated.</param>
        /// <param name="definitions">Storage for parameter definitions.</param>
        /// <param name="resolutionMode">An optional resolution mode, which determines how the resolver deals with conflicts.</param>
        public FaradayDualImageConflictResolver(IProtocol protocol, IParameterDefinitionStorage definitions, Mode resolutionMode = Mode.Prefix)
            : base(protocol, definitions, resolutionMode)
        {
        }

        /// <summary>
        ///     Gets or sets the current active application image number
        /// </summary>
        protected string ActiveApplicationImageNumber { get; set; }

        /// <summary>
        ///     Gets or sets the current active parameter section number
        /// </summary>
        protected string ActiveParameterSectionNumber { get; set; }

        /// <inheritdoc />
        public override IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision(ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger)
        {
            // Determine the active images on the device...
            if (!IsApplicableToCurrentDevice(conflictingParameters))
            {
                // Returning empty leaves the conflict unresolved rather than throwing, for devices
                // this resolver does not cover.
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            // Only the first pair's block is looked up; the second pair is assumed to sit in the
            // related block.
            var parameter1 = conflictingParameters[0].PreferNonVolatile;
            var parameter2 = conflictingParameters[1].PreferNonVolatile;

            var memoryBankName = parameter1.MemoryBlock;
            if (!_definitions.DualImageBlockRelationships.TryGetValue(memoryBankName, out var otherMemoryBank))
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            var imageNumber1 = GetMemoryBlockImageNumber(memoryBankName);
            var imageNumber2 = GetMemoryBlockImageNumber(otherMemoryBank);

            if (imageNumber1 == null || imageNumber2 == null)
            {
                throw new InvalidOperationException("Dual-image block names do not have an image number. This indicates a serious error in the firmware metadata.");
            }

            // Images are read from the device only on the first resolved conflict and then reused
            // for the life of the instance.
            if (ActiveParameterSectionNumber == null)
            {
                // Lazy determination
                DetermineActiveImages(logger);
            }

            // Determine which sections are active...
            var activeImageNumber = GetActiveBlockNumber(memoryBankName);

            // Determine which parameter is active and whether it needs swapping...
            if (imageNumber1 == activeImageNumber)
            {
                // Values 0 from the device match neither image digit and fall through to the
                // exception below.
                return GenerateResult(conflictName, parameter1, parameter2);
            }

            if (imageNumber2 == activeImageNumber)
            {
                return GenerateResult(conflictName, parameter2, parameter1);
            }

            throw new InvalidOperationException(
                FormattableString.Invariant(
                    $"Unexpected block names for dual image active block name resolution for parameters {parameter1} and {parameter2}"));
        }

        /// <summary>
        /// Check if this resolver is applicable to this device.
        /// The relevant parameters in the memory bank must exist and there must be exactly a count of 2.
        /// </summary>
        /// <param name="conflictingParameters">List of parameters in the conflict</param>
        /// <returns>True if the resolver is applicable; False otherwise</returns>
        private bool IsApplicableToCurrentDevice(ICollection<MirroredParameterPair> conflictingParameters)
        {
            if (!_isApplicableToCurrentDevice)
            {
                // Quick decline. We don't need to look it up if we're not applicable.
                return false;
            }

            // Exactly two pairs are needed because the code indexes [0] and [1].
            if (conflictingParameters.Count != 2)
            {
                // We currently only support the two-image.
                return false;
            }

            // The key is set before the lookup, so after one failed lookup this check is skipped
            // and the cached false flag decides instead.
            if (_activeBleApplicationImageParameterKey == null && !FindParameterDefinitions())
            {
                _isApplicableToCurrentDevice = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Find the relevant parameters in the Parameter Definition Storage.
        /// </summary>
        /// <returns>True if parameters are found, false otherwise</returns>
        private bool FindParameterDefinitions()
        {
            // Create a parameter key of both of these parameters.
            _activeBleApplicationImageParameterKey = new ParameterKey(BankName, BleRamNvmInformationBlockName, ActiveBleApplicationImageParameterName);
            _activeBleApplicationImageParameterDefinition = _definitions.DefinitionFor<int>(_activeBleApplicationImageParameterKey);
            _activeBleParameterSectionParameterKey = new ParameterKey(BankName, BleRamNvmInformationBlockName, ActiveBleParameterSectionParameterName);
            _activeBleParameterSectionParameterDefinition = _definitions.DefinitionFor<int>(_activeBleParameterSectionParameterKey);

            // Missing definitions mean the device has no dual-image status, which is treated as
            // not applicable rather than an error.
            if (_activeBleApplicationImageParameterDefinition == null || _activeBleParameterSectionParameterDefinition == null)
            {
                return false;
            }

            // Cannot handle multiple parameters from different banks or blocks. Don't churn...
            if (_activeBleApplicationImageParameterKey.MemoryBank != _activeBleParameterSectionParameterKey.MemoryBank
                || _activeBleApplicationImageParameterKey.MemoryBlock != _activeBleParameterSectionParameterKey.MemoryBlock)
            {
                throw new InvalidOperationException($"Cannot determine the active BLE images. Multiple reads are unsupported.");
            }

            return true;
        }

        /// <summary>
        ///     Returns active block number associated with memory block name.
        /// </summary>
        /// <param name="memoryBlockName">The memory block's name.</param>
        /// <returns>The active block number.</returns>
        private string GetActiveBlockNumber(string memoryBlockName)
        {
            if (_bleApplicationImageBlocks.Contains(memoryBlockName))
            {
                return ActiveApplicationImageNumber;
            }

            return ActiveParameterSectionNumber;
        }

        /// <summary>
        ///     Determines which combination of dual images is currently active on the device.
        /// </summary>
        /// <param name="logger">The current categorized logger.</param>
        protected virtual void DetermineActiveImages(ICategorizedLogger logger)
        {
            // The parameters are assumed to be in the same bank, block. Read them together...
            var imageAndParameterSectionNumbers = ReadActiveImageNumbersFromDevice(
                _protocol.GetComponent<IReadDataCommand>(),
                _definitions,
                _activeBleApplicationImageParameterKey.MemoryBank,
                _activeBleApplicationImageParameterDefinition,
                _activeBleParameterSectionParameterDefinition);

            // Index order follows the definitions passed in: application image first, parameter
            // section second.
            ActiveApplicationImageNumber = imageAndParameterSectionNumbers[0];
            // Accepted values are "0", "1" and "2"; anything else stops resolution with an
            // exception.
            if (ActiveApplicationImageNumber != "0" && ActiveApplicationImageNumber != "1" && ActiveApplicationImageNumber != "2")
            {
                throw new InvalidDataException(
                    FormattableString.Invariant($"The active BLE application image must be 0 or 1 or 2, but is {ActiveApplicationImageNumber} on the device."));
            }

            ActiveParameterSectionNumber = imageAndParameterSectionNumbers[1];
            if (ActiveParameterSectionNumber != "0" && ActiveParameterSectionNumber != "1" && ActiveParameterSectionNumber != "2")
            {
                throw new InvalidDataException(
                    FormattableString.Invariant($"The active BLE parameter section must be 0 or 1 or 2, but is {ActiveParameterSectionNumber} on the device."));
            }

            logger?.Info(
                FormattableString.Invariant(
                    $"BLE_NVM dual image memory blocks detected. Application image: {ActiveApplicationImageNumber}, Parameter section: {ActiveParameterSectionNumber}"));
        }

        /// <summary>
        /// Read the relevant parameters from the device
        /// </summary>
        /// <param name="readCommand">The active protocol's <see cref="IReadDataCommand"/>.</param>
        /// <param name="parameterDefinitionStorage">Storage for parameter definitions.</param>
        /// <param name="memoryBankName">Memory bank name that contains the relevant parameters.</param>
        /// <param name="parameterDefinitions">Definitions for parameters to read.</param>
        /// <returns>The parameters' values in the same order as the definitions.</returns>
        private static IReadOnlyList<string> ReadActiveImageNumbersFromDevice(
            IReadDataCommand readCommand,
            IParameterDefinitionStorage parameterDefinitionStorage,
            string memoryBankName,
            params ParameterDefinition<int>[] parameterDefinitions)
        {
            // Read from the first byte to the last parameter byte in the same read request.
            var minParameterDefinition = parameterDefinitions.MinObject(x => x.ByteOffset);
            var maxParameterDefinition = parameterDefinitions.MaxObject(x => x.ByteOffset);
            // Span from the lowest to the end of the highest parameter, e.g. offsets 4 and 5 with
            // size 1 give 5 + 1 - 4 = 2 bytes.
            var byteCountNeeded = maxParameterDefinition.ByteOffset + maxParameterDefinition.ByteSize - minParameterDefinition.ByteOffset;

            var baseAddress = (int)parameterDefinitionStorage.MemoryBankAddress(memoryBankName);
            var bleRamRead = readCommand.Read(MemoryIdentifier.ByName(memoryBankName), baseAddress + minParameterDefinition.ByteOffset, byteCountNeeded);
            // The buffer starts at the lowest offset so definitions can decode with their absolute
            // byte offsets.
            var memoryBankBuffer = new ArrayBackedRandomAccessBuffer(bleRamRead, minParameterDefinition.ByteOffset);

            // Values are returned as invariant strings to match the digit strings taken from block
            // names.
            return parameterDefinitions
                .Select(parameterDefinition => parameterDefinition.DecodeValue(memoryBankBuffer).ToString(CultureInfo.InvariantCulture))
                .ToList(2);
        }
    }
}
