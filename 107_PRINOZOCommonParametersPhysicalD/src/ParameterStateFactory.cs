using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A factory which produces parameter state objects from firmware metadata.
    /// </summary>
    public class ParameterStateFactory : IParameterStateFactory
    {
        private const string CacheNamePrefix = "ParameterDefinitions-";

        private readonly IApplicationCache _applicationCache;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IFirmwareMetadataProvider _metadataProvider;
        private readonly IParameterDefinitionFactory _definitionFactory;

        /// <summary>
        /// Create a parameter state factory with an optional <see cref="IApplicationCache"/>.
        /// </summary>
        /// <param name="metadataProvider">The metadata source.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="applicationCacheOverride">The in-memory cache to use, or a <c>null</c> to use the default cache.</param>
        /// <param name="definitionFactory">The factory to produce parameter definitions, or <c>null</c> to use the default.</param>
        public ParameterStateFactory(IFirmwareMetadataProvider metadataProvider, Logger logger, IApplicationCache applicationCacheOverride = null, IParameterDefinitionFactory definitionFactory = null)
        {
            // With no override, the shared default cache is used, so cached states are shared
            // across factory instances.
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _metadataProvider = metadataProvider.ThrowIfNull(nameof(metadataProvider));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _definitionFactory = definitionFactory ?? ParameterDefinitionFactory.Common;
        }

        /// <summary>
        /// Creates an empty parameter state with no parameter definitions loaded.
        /// </summary>
        /// <returns>An empty parameter state.</returns>
        public ParameterState CreateEmptyParameterState()
        {
            return new ParameterState();
        }

        /// <summary>
        /// Creates a representation of parameter state based on the firmware state.
        /// </summary>
        /// <param name="configurationVersion">The firmware configuration description.</param>
        /// <param name="useCaseName">The use case to obtain the parameter state for.</param>
        /// <returns>A parameter state representing the defined parameters available in device memory.</returns>
        public ParameterState Create(FirmwareConfigurationVersion configurationVersion, string useCaseName = null)
        {
            // The metadata is fetched and parsed only when the factory runs, so a cache hit skips
            // both steps.
            Func<ParameterState> factory = () => CreateParameterState(_metadataProvider.GetFirmwareMetadata(configurationVersion, _categorizedLogger));
            // Without a use case name the state is rebuilt on every call and never cached.
            if (useCaseName == null)
                return factory();

            // Each use case has its own cache keyed by configuration version, so two use cases
            // never share a ParameterState instance.
            var cache = _applicationCache.GetCache<FirmwareConfigurationVersion, ParameterState>(CacheNamePrefix + useCaseName, 2);
            return cache.AddOrGetExisting(configurationVersion, factory);
        }
        ///<summary>Finds the mirrored block for the given block.</summary>
        ///<param name="metadata">The firmware metadata to search for the block.</param>
        ///<param name="sourceBank">The source memory bank.</param>
        ///<param name="sourceBlock">The source memory block.</param>
        ///<returns>The mirrored block, or <c>null</c> if no mirror was specified.</returns>
        ///<exception cref="ArgumentOutOfRangeException">The mirrored block was specified, but could not be found.</exception>
        ///<exception cref="InvalidOperationException">Thrown when the mirrored blocks have the same volatility, different endianness, or the referenced mirror block does not point back to the specified block.</exception>
        public static Tuple<MemoryBank, MemoryBlock> GetMirroredBlockFor(FirmwareMetadata metadata, MemoryBank sourceBank, MemoryBlock sourceBlock)
        {
            // A block that is not mirrored has no partner, and callers treat the null result as
            // "not mirrored".
            if (!sourceBlock.IsMirrored)
                return null;

            var mirroredBank = metadata.MemoryBanks.FirstOrDefault(bank => bank.MemoryBlocks.Any(blk => blk.Name == sourceBlock.MirroredBlock));
            if (mirroredBank == null)
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "Specified MirroredBlock '{0}' in block '{1}' was not found.", sourceBlock.MirroredBlock, sourceBlock.Name));

            // A mirror pair must be exactly one volatile and one non-volatile block. Volatility is
            // checked per bank, so both blocks inherit it from their banks.
            if (mirroredBank.IsVolatile == sourceBank.IsVolatile)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Memory block {0}:{1} and its mirror {2}:{3} have the same volatility.", sourceBank.Name, sourceBlock.Name, mirroredBank.Name, sourceBlock.MirroredBlock));

            var mirroredBlock = mirroredBank.MemoryBlocks.First(blk => blk.Name == sourceBlock.MirroredBlock);
            if (mirroredBlock.IsBigEndian != sourceBlock.IsBigEndian)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Specified mirrored blocks '{0}' and '{1}' do not have matched endianness.", sourceBlock.MirroredBlock, mirroredBlock.Name));

            // Only the IsMirrored flag of the partner is checked, not which block it names.
            if (!mirroredBlock.IsMirrored)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "MirroredBlock '{0}' does not point back to the memory block it mirrors.", mirroredBlock.Name));

            return new Tuple<MemoryBank, MemoryBlock>(mirroredBank, mirroredBlock);
        }

        /// <summary>
        /// Performs initialization steps associated with adding memory blocks to the accessible parameter state.
        /// </summary>
        /// <param name="memoryBank">The memory bank in the accessible address space.</param>
        /// <param name="memoryBlock">The memory block in the accessible address space.</param>
        /// <param name="mirror">The mirrored block, or <c>null</c>.</param>
        /// <param name="parameterState">The parameter state being initialized.</param>
        protected virtual void InitializeMemoryBlockAccess(MemoryBank memoryBank, MemoryBlock memoryBlock, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
        {
            // We can let the caller failover to add each parameter to the param store individually, but it's hard to tell what size should be used.
            // Also, skip the size-0 memory blocks, for which no read is possible.
            if (!memoryBlock.HasParameters && (!memoryBlock.IsMirrored || !mirror.Item2.HasParameters) && memoryBlock.BitsPerWord != 0)
                AddMemoryBlockToParameterStore(memoryBank, memoryBlock, mirror, parameterState);
        }

        ///<summary>Adds a memory block to the accessible parameter state.</summary>
        ///<param name="memoryBank">The memory bank in the accessible address space.</param>
        ///<param name="memoryBlock">The memory block in the accessible address space.</param>
        ///<param name="mirror">The mirrored block, or <c>null</c>.</param>
        ///<param name="parameterState">The parameter state being initialized.</param>
        protected void AddMemoryBlockToParameterStore(MemoryBank memoryBank, MemoryBlock memoryBlock, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
        {
            if (memoryBlock.IsMirrored)
            {
                // A mirrored pair is stored once, when the volatile side is visited. Skipping the
                // non-volatile side keeps the same pair from being added twice.
                if (memoryBank.IsVolatile)
                    AddMirroredBlock(memoryBank, mirror.Item1, memoryBlock, mirror.Item2, parameterState);
            }
            else
                AddNonMirroredBlock(memoryBank, memoryBlock, parameterState);
        }

        /// <summary>
        /// Adds a description of access to a volatile mirrored parameter to the parameter store.
        /// </summary>
        /// <param name="parameterName">The parameter name.</param>
        /// <param name="volatileBank">The volatile memory bank containing the parameter.</param>
        /// <param name="nonVolatileBank">The nonvolatile memory bank containing the mirror of the parameter.</param>
        /// <param name="volatileBlock">The volatile memory block containing the parameter.</param>
        /// <param name="nonVolatileBlock">The mirrored nonvolatile memory block.</param>
        /// <param name="volatileDefinition">The parameter definition for the volatile parameter.</param>
        /// <param name="nonVolatileDefinition">The parameter definition for the nonvolatile parameter.</param>
        /// <param name="parameterState">The parameter state to make available to the use case.</param>
        /// <returns>The parameter key of the volatile and nonvolatile parameters.</returns>
        protected virtual MirroredParameterPair AddMirroredParameterDefinitionToParameterStore(string parameterName, MemoryBank volatileBank, MemoryBank nonVolatileBank, MemoryBlock volatileBlock, MemoryBlock nonVolatileBlock, ParameterDefinition volatileDefinition, ParameterDefinition nonVolatileDefinition, ParameterState parameterState)
        {
            var volatileParameterKey = new ParameterKey(volatileBank.Name, volatileBlock.Name, parameterName);
            var nonVolatileParameterKey = new ParameterKey(nonVolatileBank.Name, nonVolatileBlock.Name, parameterName);

            return AddToParameterStore(volatileParameterKey, volatileDefinition, nonVolatileParameterKey, nonVolatileDefinition, parameterState);
        }

        /// <summary>
        /// Adds a description of access to a parameter to the parameter store.
        /// </summary>
        /// <param name="bankName">The memory bank containing the parameter.</param>
        /// <param name="blockName">The memory block containing the parameter.</param>
        /// <param name="parameterName">The parameter name, or <c>null</c> if there is not an individual parameter.</param>
        /// <param name="isVolatile">Whether the address space is volatile.</param>
        /// <param name="parameterDefinition">The parameter definition.</param>
        /// <param name="parameterState">The parameter state.</param>
        /// <returns>The generated parameter key.</returns>
        protected virtual ParameterKey AddToParameterStore(string bankName, string blockName, string parameterName, bool isVolatile, ParameterDefinition parameterDefinition, ParameterState parameterState)
        {
            // A null parameter name becomes an empty string, so a whole-block entry is keyed by
            // bank and block name alone.
            var parameterKey = new ParameterKey(bankName, blockName, parameterName ?? string.Empty);
            parameterState.MirroredParameterPairs.Add(new MirroredParameterPair(parameterKey, isVolatile));
            // The indexer overwrites rather than throws, so a key that repeats replaces the
            // earlier definition while MirroredParameterPairs still gains a second entry.
            parameterState.DefinitionsByParameterKey[parameterKey] = parameterDefinition;
            return parameterKey;
        }

        private void AddBitIndexedDefinitionsForBlock(MemoryBank bank, MemoryBlock block, Tuple<MemoryBank, MemoryBlock> volatileMirror, ParameterState parameterState)
        {
            // Only primary and ordinary bit fields start a definition, so each split value is
            // registered once, under the primary part's name.
            foreach (var bitParam in block.BitIndexedParameters.Where(p => !p.IsSecondarySplitSourceParameter)) // Skip the continuation half of a split-source parameter.
            {
                if (bank.IsVolatile || volatileMirror == null)
                {
                    if (bitParam.IsPrimarySplitSourceParameter)
                    {
                        var definition = CreateSplitSourceParameterDefinition(_definitionFactory, bank, block, bitParam, block.GetContinuationOfParameter(bitParam));

                        AddToParameterStore(bank.Name, block.Name, bitParam.Name, bank.IsVolatile, definition, parameterState);
                    }
                    else
                    {
                        var parameterDefinitions = _definitionFactory.CreateBitIndexedParameterDefinitions(bank, block, bitParam);

                        foreach (var kvp in parameterDefinitions)
                        {
                            AddToParameterStore(bank.Name, block.Name, kvp.Item1, bank.IsVolatile, kvp.Item2, parameterState);
                        }
                    }
                }
                else // Mirrored nonvolatile block.
                {
                    var volatileBank = volatileMirror.Item1;
                    var volatileBlock = volatileMirror.Item2;
                    if (bitParam.IsPrimarySplitSourceParameter)
                    {
                        var splitParamContinuation = block.GetContinuationOfParameter(bitParam);

                        var nonVolatileDefinition = CreateSplitSourceParameterDefinition(_definitionFactory, bank, block, bitParam, splitParamContinuation);
                        // The volatile definition uses the same bit parameter and continuation but
                        // the volatile bank and block, so both copies describe the same field at
                        // their own addresses.
                        var volatileDefinition = CreateSplitSourceParameterDefinition(_definitionFactory, volatileBank, volatileBlock, bitParam, splitParamContinuation);

                        AddMirroredParameterDefinitionToParameterStore(bitParam.Name, volatileBank, bank, volatileBlock, block, volatileDefinition, nonVolatileDefinition, parameterState);
                    }
                    else
                    {
                        var volatileParameterDefinitions = _definitionFactory.CreateBitIndexedParameterDefinitions(volatileBank, volatileBlock, bitParam);
                        var nonVolatileParameterDefinitions = _definitionFactory.CreateBitIndexedParameterDefinitions(bank, block, bitParam);

                        // Zip pairs the volatile and non-volatile definitions by position and
                        // takes the name from the volatile side. Both lists are built from the
                        // same bit parameter, so they are expected to line up; any surplus entries
                        // in the longer list are dropped.
                        var combinedVolatileAndNonVolatileParameterDefinitions = volatileParameterDefinitions.Zip(nonVolatileParameterDefinitions, (volatileKvp, nonVolatileKvp) => new
                        {
                            Name = volatileKvp.Item1,
                            VolatileDefinition = volatileKvp.Item2,
                            NonVolatileDefinition = nonVolatileKvp.Item2
                        });

                        foreach (var paramDef in combinedVolatileAndNonVolatileParameterDefinitions)
                        {
                            AddMirroredParameterDefinitionToParameterStore(paramDef.Name, volatileBank, bank, volatileBlock, block, paramDef.VolatileDefinition, paramDef.NonVolatileDefinition, parameterState);
                        }
                    }
                }
            }
        }

        private ParameterState CreateParameterState(FirmwareMetadata metadata)
        {
            // A null metadata object and one with no bank list are both reported as a null
            // argument.
            if (metadata?.MemoryBanks == null)
                throw new ArgumentNullException(nameof(metadata));

            var parameterState = new ParameterState
            {
                AvailablePresetIndices = metadata.PresetIndices,
                MirroredBuffers = metadata.MirroredRanges ?? new List<MirroredBufferArea>(),
                MemoryBanksByName = new Dictionary<string, MemoryBank>(metadata.MemoryBanks.Count),
                TransientAddressRanges = new Dictionary<string, AddressRangeCollection>(metadata.MemoryBanks.Count),
                PresetChangeModifiedRanges = new Dictionary<string, AddressRangeCollection>(metadata.MemoryBanks.Count),
                DefinitionsByParameterKey = new Dictionary<ParameterKey, ParameterDefinition>(CountParameters(metadata))
            };

            foreach (var bank in metadata.MemoryBanks)
            {
                // Add throws on a repeated bank name, so bank names must be unique.
                parameterState.MemoryBanksByName.Add(bank.Name, bank);

                foreach (var block in bank.MemoryBlocks)
                {
                    // Mirror lookup runs for every block and throws on a bad mirror, so
                    // inconsistent metadata fails the whole build.
                    var mirroredBlock = GetMirroredBlockFor(metadata, bank, block);
                    InitializeMemoryBlockAccess(bank, block, mirroredBlock, parameterState);
                    AddParameterDefinitionsForBlock(bank, block, mirroredBlock, parameterState);
                    AddBitIndexedDefinitionsForBlock(bank, block, mirroredBlock, parameterState);
                }
            }

            // A dual image partner must be a block in the same bank with a unique name; Single
            // throws on none or several. ToDictionary throws if a block appears twice.
            var dualImageBlocks = metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks.Where(block => !string.IsNullOrWhiteSpace(block.DualImagePartnerBlock)).ToDictionary(block => block, block => bank.MemoryBlocks.Single(b => b.Name == block.DualImagePartnerBlock))).ToArray();

            parameterState.DualImageBlockRelationships = new Dictionary<string, string>(dualImageBlocks.Length);
            foreach (var kvp in dualImageBlocks)
            {
                // Add throws if two blocks in different banks share a name, since relationships
                // are keyed by block name only.
                parameterState.DualImageBlockRelationships.Add(kvp.Key.Name, kvp.Value.Name);
            }

            // Transient and preset ranges are computed per bank after all definitions, and the
            // bank-name keys must be unique as above.
            for (int i = 0; i < metadata.MemoryBanks.Count; ++i)
            {
                var bank = metadata.MemoryBanks[i];
                parameterState.TransientAddressRanges.Add(bank.Name, GenerateTransientRangesForBank(bank));
                parameterState.PresetChangeModifiedRanges.Add(bank.Name, GenerateRangesModifiedByDeviceOnPresetChange(bank));
            }

            return parameterState;
        }

        private void AddNonMirroredBlock(MemoryBank memoryBank, MemoryBlock memoryBlock, ParameterState parameterState)
        {
            var parameterDefinition = CreateBlockDefinition(memoryBank, memoryBlock);
            AddToParameterStore(memoryBank.Name, memoryBlock.Name, null, memoryBank.IsVolatile, parameterDefinition, parameterState);
        }

        private void AddMirroredBlock(MemoryBank volatileBank, MemoryBank nonVolatileBank, MemoryBlock volatileBlock, MemoryBlock nonVolatileBlock, ParameterState parameterState)
        {
            var volatileDefinition = CreateBlockDefinition(volatileBank, volatileBlock);
            var nonVolatileDefinition = CreateBlockDefinition(nonVolatileBank, nonVolatileBlock);
            AddMirroredParameterDefinitionToParameterStore(string.Empty, volatileBank, nonVolatileBank, volatileBlock, nonVolatileBlock, volatileDefinition, nonVolatileDefinition, parameterState);
        }

        private void AddParameterDefinitionsForBlock(MemoryBank bank, MemoryBlock block, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
        {
            // Volatile blocks, and blocks without a mirror, add their parameters singly. A
            // mirrored non-volatile block adds each parameter as a pair with its volatile twin, so
            // the pair is recorded once from the non-volatile side.
            if (bank.IsVolatile || mirror == null)
            {
                foreach (var param in block.Parameters)
                {
                    var parameterDefinition = _definitionFactory.CreateParameterDefinition(bank, block, param);
                    AddToParameterStore(bank.Name, block.Name, param.Name, bank.IsVolatile, parameterDefinition, parameterState);
                }
            }
            else
            {
                var volatileBank = mirror.Item1;
                var volatileBlock = mirror.Item2;

                foreach (var param in block.Parameters)
                {
                    var nonVolatileDefinition = _definitionFactory.CreateParameterDefinition(bank, block, param);
                    var volatileDefinition = _definitionFactory.CreateParameterDefinition(volatileBank, volatileBlock, param);
                    AddMirroredParameterDefinitionToParameterStore(param.Name, volatileBank, bank, volatileBlock, block, volatileDefinition, nonVolatileDefinition, parameterState);
                }
            }
        }

        /// <summary>
        /// Joins two bit fields that hold one value across two locations. The primary part supplies
        /// the low IntegerBits bits and the continuation the bits above them. Example: with 4
        /// primary bits, lower 0x5 and upper 0x3 combine to 0x35, and 0x35 decomposes back into
        /// (0x5, 0x3).
        /// </summary>
        private static SplitSourceParameter<uint> CreateSplitSourceParameterDefinition(IParameterDefinitionFactory definitionFactory, MemoryBank memoryBank, MemoryBlock block, BitIndexedParameter parameter, BitIndexedParameter parameterContinuation)
        {
            // The continuation must be found in the same block as the primary part; without it the
            // split value cannot be built, so the metadata is rejected.
            if (parameterContinuation == null)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Parameter '{0}' expected continuation '{1}' within the same block.", parameter.Name, parameter.SplitSourceSecondaryParameter));

            // Each half must produce exactly one uint definition; Single throws otherwise and the
            // cast throws if the definition is of another type.
            return new SplitSourceParameter<uint>((ParameterDefinition<uint>)definitionFactory.CreateBitIndexedParameterDefinitions(memoryBank, block, parameter).Single().Item2,
                (ParameterDefinition<uint>)definitionFactory.CreateBitIndexedParameterDefinitions(memoryBank, block, parameterContinuation).Single().Item2,
                (lowerPart, upperPart) => (upperPart << parameter.IntegerBits) | lowerPart,
                Decompose => new Tuple<uint, uint>((Decompose & ShiftExtension.MaskForBits(parameter.IntegerBits)), ((Decompose >> parameter.IntegerBits) & ShiftExtension.MaskForBits(parameterContinuation.IntegerBits))));
        }

        /// <summary>
        /// Registers both halves of a mirrored parameter and records the link between their keys.
        /// </summary>
        private static MirroredParameterPair AddToParameterStore(ParameterKey volatileParameterKey, ParameterDefinition volatileParameterDefinition, ParameterKey nonVolatileParameterKey, ParameterDefinition nonVolatileParameterDefinition, ParameterState parameterState)
        {
            var mirroredParameterPair = new MirroredParameterPair(volatileParameterKey, nonVolatileParameterKey);
            parameterState.MirroredParameterPairs.Add(mirroredParameterPair);
            parameterState.DefinitionsByParameterKey[volatileParameterKey] = volatileParameterDefinition;
            parameterState.DefinitionsByParameterKey[nonVolatileParameterKey] = nonVolatileParameterDefinition;
            return mirroredParameterPair;
        }

        /// <summary>
        /// Estimates the capacity of the definition dictionary: mirrored parameters count twice and
        /// each block counts once for its own entry. It only sets the initial size, so a wrong
        /// estimate costs memory or resizing but not correctness.
        /// </summary>
        private static int CountParameters(FirmwareMetadata metadata)
        {
            if (metadata?.MemoryBanks == null)
                return 0;

            var parameterCount = 0;
            foreach (var block in metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks))
            {
                if (block.HasParameters)
                {
                    parameterCount += block.IsMirrored ? block.Parameters.Count * 2 : block.Parameters.Count;
                }
                // We always add a parameter for the block itself.
                ++parameterCount;
            }
            return parameterCount;
        }

        /// <summary>
        /// The offset is in bank words and becomes a byte offset here, while the size stays in the
        /// block's own words with their byte width passed alongside.
        /// </summary>
        private static ParameterDefinition CreateBlockDefinition(MemoryBank memoryBank, MemoryBlock memoryBlock)
        {
            // Blocks are specified in word indices. The word sizes may or may not be the same for the memory block, so
            // convert this to bytes as part of the logical representation.
            return new ArrayParameterDefinition(
                (int)(memoryBlock.Offset * memoryBank.WordSize),
                (int)memoryBlock.SizeInWords,
                (int)memoryBlock.BytesPerWord,
                (memoryBlock.IsBigEndian) ? Endianness.BigEndian : Endianness.LittleEndian);
        }

        /// <summary>
        /// Collects the byte ranges of blocks flagged as changed by the device on a preset change.
        /// Each range starts at the word offset times the bank word size and spans words times
        /// bytes per word.
        /// </summary>
        private static AddressRangeCollection GenerateRangesModifiedByDeviceOnPresetChange(MemoryBank bank)
        {
            var ranges = new List<AddressRange>();
            foreach (var block in bank.MemoryBlocks.Where(x => x.ModifiedByPresetChange).OrderBy(b => b.Offset))
            {
                var address = (int)block.Offset * bank.WordSize;
                ranges.Add(new AddressRange(address, (int)(block.SizeInWords * block.BytesPerWord), AddressUnit.Byte));
            }

            return AddressRangeCollection.CreateFromDiscreteRanges(ranges);
        }

        /// <summary>
        /// Returns the byte ranges of the bank that no block covers. Blocks are walked in offset
        /// order and a gap is emitted whenever the next block starts past the furthest end seen so
        /// far. Example: with 4-byte words, a 64-byte bank and blocks at word offsets 0 (2 words of
        /// 4 bytes) and 4 (4 words of 4 bytes), the ranges are [8,16) and [32,64).
        /// </summary>
        private static AddressRangeCollection GenerateTransientRangesForBank(MemoryBank bank)
        {
            // A bank of size 0 is rejected here instead of yielding an empty collection, so every
            // bank in the metadata must declare a non-zero size.
            if (bank.SizeInBytes == 0)
                throw new ArgumentException("Cannot generate transient ranges in memory bank of size 0.", nameof(bank));
            var lastAddressSeen = 0;
            var discreteAddressRanges = new List<AddressRange>();
            foreach (var block in bank.MemoryBlocks.OrderBy(b => b.Offset))
            {
                // We assume that the blocks form a contiguous and ascending list of ranges through the address space.
                var generalMemoryBlockStartAddress = (int)block.Offset * bank.WordSize;
                // Overlapping or touching blocks start at or before lastAddressSeen, so they add
                // no gap; only a real hole between blocks produces a range.
                if (lastAddressSeen < generalMemoryBlockStartAddress)
                    discreteAddressRanges.Add(new AddressRange(lastAddressSeen, generalMemoryBlockStartAddress - lastAddressSeen, AddressUnit.Byte));
                // Set 'lastAddressSeen' to the end of the block
                var generalMemoryBlockExclusiveEndAddress = (int)(generalMemoryBlockStartAddress + block.SizeInWords * block.BytesPerWord);
                // The end only ever moves forward, so a block nested inside an earlier, larger
                // block cannot pull lastAddressSeen back and create a false gap.
                if (generalMemoryBlockExclusiveEndAddress > lastAddressSeen)
                    lastAddressSeen = generalMemoryBlockExclusiveEndAddress;
            }
            // The tail after the last block is unused too; if the blocks reach or pass the bank
            // size, no tail range is added.
            if (lastAddressSeen < bank.SizeInBytes)
                discreteAddressRanges.Add(new AddressRange(lastAddressSeen, (int)bank.SizeInBytes - lastAddressSeen, AddressUnit.Byte));

            return AddressRangeCollection.CreateFromDiscreteRanges(discreteAddressRanges);
        }

    }
}
