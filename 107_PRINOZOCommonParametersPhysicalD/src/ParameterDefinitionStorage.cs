/*
 * Builds a lookup from parameter keys (bank, block, name) to ParameterDefinition objects out of
 * firmware memory metadata, then answers decode, encode, quantize, range and default-value queries
 * through that lookup. The constructors only capture their inputs. The first read of
 * LazyParameterState.Value runs CreateParameterState, optionally through an application cache
 * keyed by firmware configuration version. CreateParameterState walks every bank and block,
 * resolving each mirrored block's partner and registering block-level, plain and bit-indexed
 * definitions, then adds dual-image partner names and per-bank transient and preset-change address
 * ranges. Definitions report out-of-range values during encode, decode or quantize back to
 * OnValueOutOfRange, which logs and raises ParameterValueIsOutOfRange.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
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
    /// <see cref="ParameterDefinitionStorage"/> is optimized for getting meta definitions for parameters.
    /// </summary>
    public class ParameterDefinitionStorage : IParameterDefinitionStorage, IAvailablePresetIndicesProvider, IParameterValueIsOutOfRangeNotifier
    {
        /// <summary>
        /// Holds all derived lookups; nothing is built until some member reads Value. Lazy&lt;T&gt;
        /// built from a factory alone runs it once and caches its result or its exception, so a
        /// metadata error surfaces on first use and then again on every later access.
        /// </summary>
        protected readonly Lazy<ParameterState> LazyParameterState;
        private readonly bool _useCache;
        private readonly ICategorizedLogger _logger;
        private readonly IApplicationCache _applicationCache;
        private readonly IParameterDefinitionFactory _definitionFactory;
        private readonly string _useCaseName;
        /// <summary>
        /// Raised from OnValueOutOfRange after the message has been logged, carrying the offending
        /// key as a ParameterIdentifier and whether the value was being written.
        /// </summary>
        public event EventHandler<ParameterValueIsOutOfRangeEventArgs> ParameterValueIsOutOfRange;
        /// <summary>
        /// The name is the ParameterKey's string form, cast straight to ParameterIdentifier; it may
        /// be null when no stored definition matched the reporting sender.
        /// </summary>
        private void OnParameterValueIsOutOfRange(string parameterName, bool isSetOperation)
        {
            ParameterValueIsOutOfRange?.Invoke(this, new ParameterValueIsOutOfRangeEventArgs((ParameterIdentifier)parameterName, isSetOperation));
        }

        /// <summary>
        /// Cache partition name, so storages with different use case names keep separate cached
        /// states even for the same firmware configuration version.
        /// </summary>
        private string CacheName
        {
            get { return "ParameterDefinitions-" + _useCaseName; }
        }

        /// <summary>
        /// Builds from metadata already in hand. Only the MemoryBanks null check runs eagerly;
        /// every other metadata problem appears on first access to the lazy state.
        /// </summary>
        public ParameterDefinitionStorage(FirmwareMetadata metadata, ICategorizedLogger logger, IApplicationCache applicationCache, string useCaseName, bool useCache = false, IParameterDefinitionFactory definitionFactory = null)
        {
            // The same check repeats in CreateParameterState, but failing here reports a bad
            // argument at construction instead of at first use.
            if (metadata?.MemoryBanks == null)
            {
                throw new System.ArgumentNullException(nameof(metadata));
            }
            applicationCache.ThrowIfNull(nameof(applicationCache));
            useCaseName.ThrowIfNullOrWhiteSpace(nameof(useCaseName));

            _logger = logger;
            _useCache = useCache;
            _useCaseName = useCaseName;
            _applicationCache = applicationCache;
            // Without a factory argument, definitions come from the shared
            // ParameterDefinitionFactory.Common instance.
            _definitionFactory = definitionFactory ?? ParameterDefinitionFactory.Common;
            // The closure holds the metadata object until the state has been built.
            LazyParameterState = new Lazy<ParameterState>(
                () => GetParameterState(metadata));
        }

        /// <summary>
        /// Defers loading the metadata itself: the provider is called with the configuration
        /// version only when the lazy state is first read, and only on a cache miss when caching is
        /// on.
        /// </summary>
        public ParameterDefinitionStorage(IFirmwareMetadataProvider metadataProvider, FirmwareConfigurationVersion firmwareConfiguration, ICategorizedLogger logger, IApplicationCache applicationCache, string useCaseName, bool useCache = false, IParameterDefinitionFactory definitionFactory = null)
        {
            applicationCache.ThrowIfNull(nameof(applicationCache));
            useCaseName.ThrowIfNullOrWhiteSpace(nameof(useCaseName));

            _logger = logger;
            _useCache = useCache;
            _useCaseName = useCaseName;
            _applicationCache = applicationCache;
            _definitionFactory = definitionFactory ?? ParameterDefinitionFactory.Common;
            // Unlike the metadata constructor, no argument beyond the cache and use case name is
            // checked here; a null provider only fails when the state is built.
            LazyParameterState = new Lazy<ParameterState>(
                () => GetParameterState(metadataProvider, firmwareConfiguration));
        }

        /// <summary>
        /// Hands state creation wholly to an external factory. Caching, the application cache and
        /// the definition factory are not set by this constructor, so _useCache stays false and the
        /// Initialization members below are not reached through this path.
        /// </summary>
        public ParameterDefinitionStorage(IParameterStateFactory parameterStateFactory, FirmwareConfigurationVersion configurationVersion, Logger logger = null, string useCaseName = null)
        {
            configurationVersion.ThrowIfNull(nameof(configurationVersion));
            parameterStateFactory.ThrowIfNull(nameof(parameterStateFactory));

            // A logger is always present here, so out-of-range values from instances made this way
            // are logged and raised as events rather than thrown.
            _logger = (logger ?? Logger.Common()).BindCategory(this);
            LazyParameterState = new Lazy<ParameterState>(
                () => parameterStateFactory.Create(configurationVersion, useCaseName));
        }

        /// <summary>
        /// Creates a storage from a default-constructed FirmwareMetadata; it still has to pass the
        /// constructor's MemoryBanks check.
        /// </summary>
        public static ParameterDefinitionStorage Empty(ICategorizedLogger logger, IApplicationCache applicationCache, string useCaseName, bool useCache = false)
        {
            return new ParameterDefinitionStorage(new FirmwareMetadata(), logger, applicationCache, useCaseName, useCache);
        }

        #region IParameterDefinitionStorage Members
        /// <summary>
        /// Reading any of these members triggers the one-time build of the parameter state.
        /// </summary>
        public IEnumerable<ParameterKey> ParameterKeys => DefinitionsByParameterKey.Keys;

        public IReadOnlyList<int> AvailablePresetIndices => LazyParameterState.Value.AvailablePresetIndices;

        public IEnumerable<MirroredParameterPair> MirroredParameterPairs => LazyParameterState.Value.MirroredParameterPairs;

        public IEnumerable<MirroredBufferArea> MirroredBuffers => LazyParameterState.Value.MirroredBuffers;

        /// <summary>
        /// Per bank name, the byte ranges that no memory block covers, as produced by
        /// GenerateTransientRangesForBank.
        /// </summary>
        public IDictionary<string, AddressRangeCollection> TransientAddressRanges => LazyParameterState.Value.TransientAddressRanges;

        /// <summary>
        /// Per bank name, the byte ranges of blocks flagged ModifiedByPresetChange.
        /// </summary>
        public IReadOnlyDictionary<string, AddressRangeCollection> PresetChangeModifiedRanges => LazyParameterState.Value.PresetChangeModifiedRanges;

        /// <summary>
        /// Maps a block name to the name of its dual-image partner block.
        /// </summary>
        public IDictionary<string, string> DualImageBlockRelationships => LazyParameterState.Value.DualImageBlockRelationships;

        #endregion

        /// <summary>
        /// Returns the gaps between memory blocks inside a bank. Blocks are walked by offset while
        /// usedBytes tracks the furthest byte covered so far. Example: a 100-byte bank, WordSize 2,
        /// block A at offset 5 with 8 bytes, block B at offset 20 with 10 bytes gives gaps (0,10),
        /// (18,22) and (50,50).
        /// </summary>
        private static AddressRangeCollection GenerateTransientRangesForBank(MemoryBank bank)
        {
            // A zero-size bank makes the whole state build fail, because CreateParameterState
            // calls this for every bank.
            if (bank.SizeInBytes == 0)
            {
                throw new System.ArgumentException(@"Cannot generate transient ranges in memory bank of size 0.", nameof(bank));
            }

            int usedBytes = 0;
            var transientRanges = new List<AddressRange>();
            // Sorting is required: the gap test assumes each block starts at or after the previous
            // ones.
            foreach (var block in bank.MemoryBlocks.OrderBy(b => b.Offset))
            {
                // The start converts words to bytes with the bank's WordSize, while the length
                // below uses the block's own BytesPerWord.
                int offsetBytes = (int)block.Offset * bank.WordSize;
                // Only a strictly positive gap is recorded; a block that starts inside or right at
                // the end of covered space adds nothing.
                if (usedBytes < offsetBytes)
                {
                    transientRanges.Add(new AddressRange(usedBytes, offsetBytes - usedBytes, AddressUnit.Byte));
                }

                int blockEndOffsetBytes = (int)(offsetBytes + block.SizeInWords * block.BytesPerWord);
                // usedBytes only grows, so a block nested inside an earlier one cannot shrink the
                // covered region or create a false gap.
                if (blockEndOffsetBytes > usedBytes)
                {
                    usedBytes = blockEndOffsetBytes;
                }
            }

            // Whatever lies after the last block, up to the bank size, is the trailing gap.
            if (usedBytes < bank.SizeInBytes)
            {
                transientRanges.Add(new AddressRange(usedBytes, (int)bank.SizeInBytes - usedBytes, AddressUnit.Byte));
            }

            return AddressRangeCollection.CreateFromDiscreteRanges(transientRanges);
        }

        /// <summary>
        /// Unlike the transient ranges, this lists the blocks themselves: every block flagged
        /// ModifiedByPresetChange becomes one byte range, with the start in bank words times
        /// WordSize and the length in words times BytesPerWord.
        /// </summary>
        private static AddressRangeCollection GenerateRangesModifiedByDeviceOnPresetChange(MemoryBank bank)
        {
            var transientRanges = new List<AddressRange>();
            foreach (var block in bank.MemoryBlocks.Where(x => x.ModifiedByPresetChange).OrderBy(b => b.Offset))
            {
                int offsetBytes = (int)block.Offset * bank.WordSize;
                transientRanges.Add(new AddressRange(offsetBytes, (int)(block.SizeInWords * block.BytesPerWord), AddressUnit.Byte));
            }
            return AddressRangeCollection.CreateFromDiscreteRanges(transientRanges);
        }

        #region Variables

        /// <summary>
        /// Private views over the lazily built state; each access goes through
        /// LazyParameterState.Value.
        /// </summary>
        private IDictionary<ParameterKey, ParameterDefinition> DefinitionsByParameterKey => LazyParameterState.Value.DefinitionsByParameterKey;

        /// <summary>
        /// Keys are bank names (that correspond to the memory banks). 
        /// Same object as MemoryMap.Banks. Just in dictionary format for easier lookups.
        /// </summary>
        private Dictionary<string, MemoryBank> MemoryBanksByName => LazyParameterState.Value.MemoryBanksByName;
        #endregion

        #region Initialization

        /// <summary>
        /// With caching off, the metadata is fetched and parsed for each new storage instance. With
        /// caching on, the factory delegate goes to the cache under the firmware configuration
        /// version, inside the cache named for this use case.
        /// </summary>
        private ParameterState GetParameterState(IFirmwareMetadataProvider metadataProvider, FirmwareConfigurationVersion firmwareConfiguration)
        {
            // Wrapping the load in a delegate means the provider is called only if the state
            // actually has to be created.
            Func<ParameterState> createParameterState = () =>
            {
                var metadata = metadataProvider.GetFirmwareMetadata(firmwareConfiguration, _logger);
                return CreateParameterState(metadata);
            };

            if (!_useCache)
            {
                return createParameterState();
            }

            // The 2 is passed through to GetCache unchanged; its meaning lies with the cache
            // implementation.
            var cache = _applicationCache.GetCache<FirmwareConfigurationVersion, ParameterState>(CacheName, 2);
            return cache.AddOrGetExisting(firmwareConfiguration, createParameterState);
        }

        /// <summary>
        /// Same as the provider overload, except the cache key is the version read from the
        /// metadata object itself.
        /// </summary>
        private ParameterState GetParameterState(FirmwareMetadata metadata)
        {
            Func<ParameterState> createParameterState = () => CreateParameterState(metadata);

            if (!_useCache)
            {
                return createParameterState();
            }

            var cache = _applicationCache.GetCache<FirmwareConfigurationVersion, ParameterState>(CacheName, 2);
            return cache.AddOrGetExisting(metadata.FirmwareConfigurationVersion, createParameterState);
        }

        /// <summary>
        /// Subclasses can override this to supply a derived ParameterState that is then filled in
        /// by CreateParameterState.
        /// </summary>
        protected virtual ParameterState CreateEmptyParameterState() => new ParameterState();

        /// <summary>
        /// Single pass that fills every lookup in the state. Within each bank, every block goes
        /// through mirror resolution, block-level registration, plain parameters and then
        /// bit-indexed parameters. Dual-image relationships and address ranges are added only after
        /// all banks are in, since they need the complete bank list.
        /// </summary>
        private ParameterState CreateParameterState(FirmwareMetadata metadata)
        {
            if (metadata?.MemoryBanks == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            var result = CreateEmptyParameterState();

            // Preset indices are taken from the metadata as is.
            result.AvailablePresetIndices = metadata.PresetIndices;
            // A missing mirrored-range list becomes an empty one, so MirroredBuffers never returns
            // null from a built state.
            result.MirroredBuffers = metadata.MirroredRanges ?? new List<MirroredBufferArea>();
            result.MemoryBanksByName = new Dictionary<string, MemoryBank>(metadata.MemoryBanks.Count);
            result.TransientAddressRanges = new Dictionary<string, AddressRangeCollection>(metadata.MemoryBanks.Count);
            result.PresetChangeModifiedRanges = new Dictionary<string, AddressRangeCollection>(metadata.MemoryBanks.Count);
            // The capacity is only an estimate from CountParameters; the dictionary still grows if
            // more keys are added.
            result.DefinitionsByParameterKey = new Dictionary<ParameterKey, ParameterDefinition>(CountParameters(metadata));

            // Store metadata in parameter storage
            foreach (var bank in metadata.MemoryBanks)
            {
                // Dictionary.Add throws if two banks share a name, which stops the build.
                result.MemoryBanksByName.Add(bank.Name, bank);

                // Mirror resolution throws for an invalid mirror, such as a missing partner, equal
                // volatility, differing endianness or a partner not flagged as mirrored.
                foreach (var block in bank.MemoryBlocks)
                {
                    // Retrieve non-volatile mirror
                    var volatileMirror = GetMirroredBlockFor(metadata, bank, block);

                    // Create Memory Block Definitions
                    InitializeMemoryBlockAccess(bank, block, volatileMirror, result);

                    #region Create Parameter Definitions
                    // Parameters the device can read/write
                    AddParameterDefinitionsForBlock(bank, block, volatileMirror, result);

                    // A special class of parameters. We can read only the bits in a word that this parameter is attached to.
                    AddBitIndexedDefinitionsForBlock(bank, block, volatileMirror, result);

                    #endregion
                }
            }

            // FW needs to know the mirrored memory block relation ship in order to be able handle the preset config. 
            // To ensure that QuantumEditor behaves the same as FW, this information is also stored in QuantumEditor.
            // QuantumEditor use this information to determine if a memory block can be written according to the mirrored block being Read-Only.
            var dualImageBlocks = metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks.Where(block => !string.IsNullOrWhiteSpace(block.DualImagePartnerBlock)).ToDictionary(block => block, block => bank.MemoryBlocks.Single(b => b.Name == block.DualImagePartnerBlock))).ToArray();
            // dualImageBlocks pairs each block that names a DualImagePartnerBlock with its
            // partner. The partner must occur exactly once within the same bank, or Single throws.
            result.DualImageBlockRelationships = new Dictionary<string, string>(dualImageBlocks.Length);
            for (int index = 0; index < dualImageBlocks.Length; index++)
            {
                KeyValuePair<MemoryBlock, MemoryBlock> kvp = dualImageBlocks[index];
                // Keyed by block name, so two blocks in different banks with the same name and a
                // partner make Add throw.
                result.DualImageBlockRelationships.Add(kvp.Key.Name, kvp.Value.Name);
            }

            for (int i = 0; i < metadata.MemoryBanks.Count; i++)
            {
                MemoryBank bank = metadata.MemoryBanks[i];
                // Both per-bank range sets are derived from the raw block layout, independent of
                // which parameters were registered.
                result.TransientAddressRanges.Add(bank.Name, GenerateTransientRangesForBank(bank));
                result.PresetChangeModifiedRanges.Add(bank.Name, GenerateRangesModifiedByDeviceOnPresetChange(bank));
            }

            return result;
        }

        /// <summary>
        /// Registers one definition per parameter. A volatile block, or one without a mirror, gets
        /// a single key in its own bank. A non-volatile mirrored block gets a volatile/non-volatile
        /// key pair with one definition per side.
        /// </summary>
        private void AddParameterDefinitionsForBlock(MemoryBank bank, MemoryBlock block, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
        {
            // The volatile side of a mirrored pair also takes this branch, so its parameters get
            // standalone entries as well; the dictionary indexer lets a later write for the same
            // key replace an earlier one.
            if (bank.IsVolatile || mirror == null)
            {
                foreach (var parameter in block.Parameters)
                {
                    var parameterDefinition = _definitionFactory.CreateParameterDefinition(bank, block, parameter);
                    AddToParameterStore(bank.Name, block.Name, parameter.Name, bank.IsVolatile, parameterDefinition, parameterState);
                }
            }
            else
            {
                // Here bank is non-volatile and GetMirroredBlockFor demands opposite volatility,
                // so mirror.Item1 and mirror.Item2 are the volatile partner bank and block.
                var nonMirroredBank = mirror.Item1;
                var nonMirroredBlock = mirror.Item2;

                foreach (var parameter in block.Parameters)
                {
                    var volatileParameterDefinition = _definitionFactory.CreateParameterDefinition(bank, block, parameter);
                    var nonVolatileParameterDefinition = _definitionFactory.CreateParameterDefinition(nonMirroredBank, nonMirroredBlock, parameter);
                    // Argument order puts the partner bank and block, with the definition built
                    // from them, in the volatile slots, and this bank's in the non-volatile slots.
                    AddMirroredParameterDefinitionToParameterStore(parameter.Name, nonMirroredBank, bank, nonMirroredBlock, block, nonVolatileParameterDefinition, volatileParameterDefinition, parameterState);
                }
            }
        }

        /// <summary>
        /// Same volatile/mirrored split as AddParameterDefinitionsForBlock, for parameters that
        /// occupy bits of a word. A plain bit-indexed parameter may expand into several named
        /// definitions, while a split parameter becomes one combined definition.
        /// </summary>
        private void AddBitIndexedDefinitionsForBlock(MemoryBank bank, MemoryBlock block, Tuple<MemoryBank, MemoryBlock> volatileMirror, ParameterState parameterState)
        {
            // Secondary halves of split parameters are skipped because their primary already pulls
            // them in as its continuation.
            var bitIndexedParameters = block.BitIndexedParameters.Where(p => !p.IsSecondarySplitSourceParameter);
            foreach (var parameter in bitIndexedParameters)
            {
                if (bank.IsVolatile || volatileMirror == null)
                {
                    if (parameter.IsPrimarySplitSourceParameter)
                    {
                        // The continuation is looked up in the same block;
                        // CreateSplitSourceParameterDefinition throws if it is missing.
                        var splitSourceParameter = CreateSplitSourceParameterDefinition(_definitionFactory, bank, block, parameter, block.GetContinuationOfParameter(parameter));
                        AddToParameterStore(bank.Name, block.Name, parameter.Name, bank.IsVolatile, splitSourceParameter, parameterState);
                    }
                    else
                    {
                        var bitParameters = _definitionFactory.CreateBitIndexedParameterDefinitions(bank, block, parameter);
                        foreach (var bitParameter in bitParameters)
                        {
                            // Item1 of each tuple is the name used as the parameter name of the
                            // key.
                            AddToParameterStore(bank.Name, block.Name, bitParameter.Item1, bank.IsVolatile, bitParameter.Item2, parameterState);
                        }
                    }
                }
                else
                {
                    var nonMirroredBank = volatileMirror.Item1;
                    var nonMirroredBlock = volatileMirror.Item2;

                    // Both sides share the continuation found in this block; only the bank and
                    // block used for addressing differ.
                    if (parameter.IsPrimarySplitSourceParameter)
                    {
                        var continuationParameter = block.GetContinuationOfParameter(parameter);
                        var splitSourceParameter = CreateSplitSourceParameterDefinition(_definitionFactory, bank, block, parameter, continuationParameter);
                        var nonMirroredSplitSourceParameter = CreateSplitSourceParameterDefinition(_definitionFactory, nonMirroredBank, nonMirroredBlock, parameter, continuationParameter);
                        AddMirroredParameterDefinitionToParameterStore(parameter.Name, nonMirroredBank, bank, nonMirroredBlock, block,
                            nonMirroredSplitSourceParameter, splitSourceParameter,
                            parameterState);
                    }
                    else
                    {
                        // One definition list per side, built from the same parameter, so the nth
                        // entries are expected to describe the same bit.
                        var nonMirroredBitParameters = _definitionFactory.CreateBitIndexedParameterDefinitions(nonMirroredBank, nonMirroredBlock, parameter);
                        var bitParameters = _definitionFactory.CreateBitIndexedParameterDefinitions(bank, block, parameter);

                        // Zip pairs entries by position and stops at the shorter list. The name is
                        // taken from the partner-side tuple.
                        var allParameters = nonMirroredBitParameters.Zip(bitParameters, (nonVolatileKvp, volatileKvp) =>
                            new
                            {
                                Name = nonVolatileKvp.Item1,
                                NonVolatileDefinition = nonVolatileKvp.Item2,
                                VolatileDefinition = volatileKvp.Item2,
                            });
                        foreach (var param in allParameters)
                        {
                            AddMirroredParameterDefinitionToParameterStore(param.Name, nonMirroredBank, bank, nonMirroredBlock, block, param.NonVolatileDefinition, param.VolatileDefinition, parameterState);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Registers a whole-block definition only for blocks without parameters, including through
        /// the mirror, and with a non-zero BitsPerWord. A block that is itself empty but whose
        /// mirror has parameters is also skipped. Subclasses may override the choice.
        /// </summary>
        protected virtual void InitializeMemoryBlockAccess(MemoryBank memoryBank, MemoryBlock memoryBlock, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
        {
            // For a mirrored block, mirror is never null here, because GetMirroredBlockFor returns
            // a tuple or throws.
            bool isNeeded = !(memoryBlock.HasParameters || (memoryBlock.IsMirrored && mirror.Item2.HasParameters));
            // A BitsPerWord of 0 is excluded from block-level access.
            isNeeded = isNeeded && memoryBlock.BitsPerWord != 0;
            if (isNeeded)
            {
                AddMemoryBlockToParameterStore(memoryBank, memoryBlock, mirror, parameterState);
            }
        }

        protected void AddMemoryBlockToParameterStore(MemoryBank memoryBank, MemoryBlock memoryBlock, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
        {
            // A mirrored block is registered only while visiting its volatile side, so each
            // mirrored pair of blocks is added once rather than once per side.
            if (memoryBlock.IsMirrored)
            {
                if (memoryBank.IsVolatile)
                {
                    AddMirroredBlock(memoryBank, mirror.Item1, memoryBlock, mirror.Item2, parameterState);
                }
            }
            else
            {
                AddNonMirroredBlock(memoryBank, memoryBlock, parameterState);
            }
        }

        private void AddNonMirroredBlock(MemoryBank memoryBank, MemoryBlock memoryBlock, ParameterState parameterState)
        {
            var definition = CreateBlockDefinition(memoryBank, memoryBlock);
            AddToParameterStore(memoryBank.Name, memoryBlock.Name, null, memoryBank.IsVolatile, definition, parameterState);
        }

        /// <summary>
        /// The block definitions for both sides use each side's own offset and word size.
        /// </summary>
        private void AddMirroredBlock(MemoryBank volatileBank, MemoryBank nonVolatileBank, MemoryBlock volatileBlock, MemoryBlock nonVolatileBlock, ParameterState parameterState)
        {
            var volatileDefinition = CreateBlockDefinition(volatileBank, volatileBlock);
            var nonVolatileDefinition = CreateBlockDefinition(nonVolatileBank, nonVolatileBlock);
            // An empty parameter name marks these keys as block-level keys.
            AddMirroredParameterDefinitionToParameterStore(string.Empty, volatileBank, nonVolatileBank, volatileBlock, nonVolatileBlock, volatileDefinition, nonVolatileDefinition, parameterState);
        }

        /// <summary>
        /// Exposes a block as an array of SizeInWords elements of BytesPerWord bytes each. The
        /// start is in bytes, for example offset 5 in a bank with WordSize 4 gives byte 20. Byte
        /// order follows the block's IsBigEndian flag.
        /// </summary>
        private static ParameterDefinition CreateBlockDefinition(MemoryBank memoryBank, MemoryBlock memoryBlock)
        {
            return new ArrayParameterDefinition((int)(memoryBlock.Offset * memoryBank.WordSize), (int)memoryBlock.SizeInWords, (int)memoryBlock.BytesPerWord,
                memoryBlock.IsBigEndian ? Endianness.BigEndian : Endianness.LittleEndian);
        }

        /// <summary>
        /// Registers a key for one non-mirrored definition; a null parameter name stands for the
        /// whole block.
        /// </summary>
        protected virtual ParameterKey AddToParameterStore(string bankName, string blockName, string parameterName, bool isVolatile, ParameterDefinition parameterDefinition, ParameterState parameterState)
        {
            var parameterKey = new ParameterKey(bankName, blockName, parameterName ?? string.Empty);

            // A MirroredParameterPair is also made for a non-mirrored key, holding just the key
            // and its volatility.
            parameterState.MirroredParameterPairs.Add(new MirroredParameterPair(parameterKey, isVolatile));
            // The indexer, not Add, so re-registering a key replaces the earlier definition
            // instead of throwing.
            parameterState.DefinitionsByParameterKey[parameterKey] = parameterDefinition;

            return parameterKey;
        }

        /// <summary>
        /// Registers both keys of a mirrored pair plus the pair record linking them; existing
        /// definitions under either key are replaced.
        /// </summary>
        private static MirroredParameterPair AddToParameterStore(ParameterKey volatileParameterKey, ParameterDefinition volatileParameterDefinition, ParameterKey nonVolatileParameterKey, ParameterDefinition nonVolatileParameterDefinition, ParameterState parameterState)
        {
            var mirroredParameterPair = new MirroredParameterPair(volatileParameterKey, nonVolatileParameterKey);
            parameterState.MirroredParameterPairs.Add(mirroredParameterPair);
            parameterState.DefinitionsByParameterKey[volatileParameterKey] = volatileParameterDefinition;
            parameterState.DefinitionsByParameterKey[nonVolatileParameterKey] = nonVolatileParameterDefinition;

            return mirroredParameterPair;
        }

        #endregion

        #region Loading from Parameters

        /// <summary>
        /// Get mirrored memory block for source block if sourceBlock is mirrored. Otherwise return null.
        /// </summary>
        /// <param name="metadata">The <see cref="FirmwareMetadata"/>.</param>
        /// <param name="sourceBank">The <see cref="MemoryBank"/> to source the block from.</param>
        /// <param name="sourceBlock">The block to get mirror for.</param>
        /// <returns>Returns the mirrored block for the source block if the source block is mirrored. Otherwise null.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the memory block and its mirror have the same volatility or different endianness, or the mirror is not mirrored itself.
        /// </exception>
        public static Tuple<MemoryBank, MemoryBlock> GetMirroredBlockFor(FirmwareMetadata metadata, MemoryBank sourceBank, MemoryBlock sourceBlock)
        {
            // A block not flagged as mirrored has no partner; callers treat null as non-mirrored.
            if (!sourceBlock.IsMirrored)
            {
                return null;
            }

            // Partner lookup is by block name alone across all banks; the first bank holding a
            // block with that name wins.
            var mirroredBank = metadata.MemoryBanks.FirstOrDefault(bank => bank.MemoryBlocks.Any(blk => blk.Name == sourceBlock.MirroredBlock));
            if (mirroredBank == null)
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, @"Specified MirroredBlock '{0}' in block '{1}' was not found.", sourceBlock.MirroredBlock, sourceBlock.Name));
            }

            // A mirror must link a volatile block with a non-volatile one; callers rely on this to
            // tell the sides apart.
            if (mirroredBank.IsVolatile == sourceBank.IsVolatile)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, @"Memory block {0}:{1} and its mirror {2}:{3} have the same volatility.", sourceBank.Name, sourceBlock.Name, mirroredBank.Name, sourceBlock.MirroredBlock));
            }

            // This repeats the search inside the bank already found, so it cannot fail here.
            var mirroredBlock = mirroredBank.MemoryBlocks.First(blk => blk.Name == sourceBlock.MirroredBlock);
            // Both sides must agree on byte order, because the same parameter layout is applied to
            // both.
            if (mirroredBlock.IsBigEndian != sourceBlock.IsBigEndian)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, @"Specified mirrored blocks '{0}' and '{1}' do not have matched endianness.", sourceBlock.MirroredBlock, mirroredBlock.Name));
            }

            // The partner must itself be flagged as mirrored; only the flag is checked, not which
            // block it names.
            if (!mirroredBlock.IsMirrored)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, @"MirroredBlock '{0}' does not point back to the memory block it mirrors.", mirroredBlock.Name));
            }

            return new Tuple<MemoryBank, MemoryBlock>(mirroredBank, mirroredBlock);
        }

        /// <summary>
        /// Joins two bit-indexed parameters into one uint value. Each half's definition must be the
        /// single entry the factory returns for it and must be a ParameterDefinition&lt;uint&gt;,
        /// or the cast or Single throws.
        /// </summary>
        private static SplitSourceParameter<uint> CreateSplitSourceParameterDefinition(IParameterDefinitionFactory definitionFactory, MemoryBank memoryBank, MemoryBlock block, BitIndexedParameter parameter, BitIndexedParameter parameterContinuation)
        {
            if (parameterContinuation == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, @"Parameter '{0}' expected continuation '{1}' within the same block.", parameter.Name, parameter.SplitSourceSecondaryParameter));
            }

            // Combining shifts the continuation above the primary's IntegerBits. Example:
            // IntegerBits 4, primary 5 and continuation 3 give (3 << 4) | 5 = 53. Splitting takes
            // v masked for the primary and v shifted right by IntegerBits, masked for the
            // continuation.
            return new SplitSourceParameter<uint>(
                (ParameterDefinition<uint>)(object)definitionFactory.CreateBitIndexedParameterDefinitions(memoryBank, block, parameter).Single().Item2,
                (ParameterDefinition<uint>)(object)definitionFactory.CreateBitIndexedParameterDefinitions(memoryBank, block, parameterContinuation).Single().Item2,
                (a, b) => (b << parameter.IntegerBits) | a,
                v => new Tuple<uint, uint>(v & parameter.IntegerBits.MaskForBits(), (v >> parameter.IntegerBits) & parameterContinuation.IntegerBits.MaskForBits()));
        }

        /// <summary>
        /// Add parameter to mirrored block.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="volatileBank">Volatile bank.</param>
        /// <param name="nonVolatileBank">Non-volatile bank.</param>
        /// <param name="volatileBlock">Volatile block.</param>
        /// <param name="nonVolatileBlock">Non-volatile block.</param>
        /// <param name="volatileDefinition">Definition for accessing parameter in volatile memory.</param>
        /// <param name="nonVolatileDefinition">Definition for accessing parameter in non-volatile memory.</param>
        /// <param name="parameterState">The state of parameters.</param>
        protected virtual MirroredParameterPair AddMirroredParameterDefinitionToParameterStore(string parameterName, MemoryBank volatileBank, MemoryBank nonVolatileBank, MemoryBlock volatileBlock, MemoryBlock nonVolatileBlock, ParameterDefinition volatileDefinition, ParameterDefinition nonVolatileDefinition, ParameterState parameterState)
        {
            // Both keys use the same parameter name, so a mirrored parameter differs between sides
            // only by bank and block.
            var volatileParameterKey = new ParameterKey(volatileBank.Name, volatileBlock.Name, parameterName);
            var nonVolatileParameterKey = new ParameterKey(nonVolatileBank.Name, nonVolatileBlock.Name, parameterName);
            // Virtual so subclasses can change how mirrored pairs are recorded; the base version
            // defers to the static AddToParameterStore.
            return AddToParameterStore(volatileParameterKey, volatileDefinition, nonVolatileParameterKey, nonVolatileDefinition, parameterState);
        }
        #endregion

        #region IParameterDataProvider Members

        public IEnumerable<ParameterKey> ParameterKeysFor(string parameterName)
        {
            // Linear scan over every key; a mirrored parameter matches once per side and, through
            // the standalone volatile entry, possibly in several banks.
            return ParameterKeys.Where(key => key.Name == parameterName);
        }

        public ParameterDefinition<T> DefinitionFor<T>(string memoryType, string memoryBlock, string parameterName)
        {
            return DefinitionFor<T>(new ParameterKey(memoryType, memoryBlock, parameterName));
        }

        public ParameterDefinition<T> DefinitionFor<T>(ParameterKey parameter)
        {
            ParameterDefinition result;
            // A missing key leaves result null, so this returns null instead of throwing.
            DefinitionsByParameterKey.TryGetValue(parameter, out result);

            // A null return also happens when the stored definition is not a
            // ParameterDefinition<T> for the requested T.
            return result as ParameterDefinition<T>;
        }

        public ParameterDefinition DefinitionFor(ParameterKey parameter)
        {
            ParameterDefinition result;
            DefinitionsByParameterKey.TryGetValue(parameter, out result);

            return result;
        }

        /// <summary>
        /// Reads each requested key's value from the buffer using its stored definition. The whole
        /// call fails on the first unknown key or decode error; no partial result is returned.
        /// </summary>
        public IDictionary<ParameterKey, object> DecodeParameters(IRandomAccessBuffer buffer, IEnumerable<ParameterKey> parameters)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Materialises the sequence once, so the caller's enumerable is read only once.
            var keys = parameters.ToArray();
            var result = new Dictionary<ParameterKey, object>(keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                var parameterKey = keys[i];
                // Unknown keys throw ArgumentException before any decoding is tried for that key.
                if (!DefinitionsByParameterKey.ContainsKey(parameterKey))
                {
                    throw new ArgumentException(@"Parameter not found with key: " + parameterKey, nameof(parameters));
                }

                // A decode failure is rethrown as InvalidOperationException naming the key, with
                // the original as the inner exception.
                try
                {
                    // A duplicate key in the request makes Add throw; that exception is wrapped
                    // like a decode error.
                    result.Add(parameterKey, DefinitionsByParameterKey[parameterKey].DecodeValueAsObject(buffer, OnValueOutOfRange));
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture,
                        "Could not read value from parameter {0}", parameterKey), ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Callback handed to definitions for encode, decode and quantize. It turns the reporting
        /// definition back into its key, builds a message and either logs it and raises the event
        /// or, with no logger, throws.
        /// </summary>
        private void OnValueOutOfRange(ParameterDefinition sender, ParameterDefinition.OutOfRangeOperation operation, object value, object minValue, object maxValue)
        {
            // Finds the key by reference equality of the definition. SingleOrDefault throws if the
            // same definition instance is stored under more than one key.
            var parameterName = DefinitionsByParameterKey.SingleOrDefault(kvp => kvp.Value == sender).Key;
            // If no top-level definition matches, the sender may be one of the inner definitions
            // of a collection, such as a split parameter's halves; the first collection holding it
            // gives the key.
            if (parameterName == null)
            {
                foreach (var kvp in DefinitionsByParameterKey)
                {
                    // The first match wins; if nothing matches, parameterName stays null and the
                    // message shows an empty name.
                    if ((kvp.Value as IParameterDefinitionCollection)?.InternalParameterDefinitions.SingleOrDefault(def => def == sender) != null)
                    {
                        parameterName = kvp.Key;
                        break;
                    }
                }
            }

            string messageTemplate;
            if (operation == ParameterDefinition.OutOfRangeOperation.Read)
            {
                messageTemplate = @"The {0} parameter is out of range. {1} was read. Constrained to bounds [{2},{3}]";
            }
            else
            {
                messageTemplate = @"The {0} parameter is out of range. Could not set it to {1}. Constrained to bounds [{2},{3}]";
            }

            string message = string.Format(CultureInfo.InvariantCulture, messageTemplate, parameterName, value, minValue, maxValue);

            // Only storages with no logger, which the third constructor never produces, turn
            // out-of-range values into an exception.
            if (_logger == null)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, message);
            }

            _logger.Error(message);
            // Only an OutOfRangeOperation of Set counts as a set operation; every other value is
            // reported as a read.
            OnParameterValueIsOutOfRange(parameterName?.ToString(), operation == ParameterDefinition.OutOfRangeOperation.Set);
        }

        /// <summary>
        /// Throws for an unknown key instead of returning a default.
        /// </summary>
        public bool IsReadOnly(ParameterKey parameter)
        {
            if (!DefinitionsByParameterKey.ContainsKey(parameter))
            {
                throw new ArgumentException(@"Parameter not found with key: " + parameter, nameof(parameter));
            }
            return DefinitionsByParameterKey[parameter].IsReadOnly;
        }

        /// <summary>
        /// Default values are served only for parameter keys and for block keys of blocks without
        /// parameters. Any unknown key or block-with-parameters key fails the whole call.
        /// </summary>
        public IDictionary<ParameterKey, object> GetDefaultValuesFor(IEnumerable<ParameterKey> parameters)
        {
            var keys = parameters.ToArray();
            var result = new Dictionary<ParameterKey, object>(keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                var parameterKey = keys[i];
                if (!DefinitionsByParameterKey.ContainsKey(parameterKey))
                {
                    throw new ArgumentException(@"Parameter not found with key: " + parameterKey, nameof(parameters));
                }
                // For a key that names a parameter, this check is false, so only block-level keys
                // can be rejected here.
                if (DoesMemoryBlockHaveParameters(parameterKey, LazyParameterState.Value.MemoryBanksByName))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"The '{parameterKey}' key is for a memory block that has parameters. Only parameter-less memory blocks have default values."));
                }

                // Raw values come straight from the definition, with no conversion to a typed
                // value.
                result.Add(parameterKey, DefinitionFor(parameterKey).RawDefaultValue);
            }

            return result;
        }

        /// <summary>
        /// Typed form of GetDefaultValuesFor for one key; the same two checks apply.
        /// </summary>
        public T GetDefaultValueFor<T>(ParameterKey key)
        {
            if (!DefinitionsByParameterKey.ContainsKey(key))
            {
                throw new ArgumentException(@"Parameter not found with key: " + key, nameof(key));
            }
            if (DoesMemoryBlockHaveParameters(key, LazyParameterState.Value.MemoryBanksByName))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The '{key}' key is for a memory block that has parameters. Only parameter-less memory blocks have default values."));
            }

            // DefinitionFor<T> returns null when the stored definition is not
            // ParameterDefinition<T>, so a wrong T fails on the DefaultValue access.
            return DefinitionFor<T>(key).DefaultValue;
        }

        /// <summary>
        /// Same checks and shape as GetDefaultValuesFor, returning each definition's RawMinValue.
        /// </summary>
        public IDictionary<ParameterKey, object> GetMinValuesFor(IEnumerable<ParameterKey> parameters)
        {
            var keys = parameters.ToArray();
            var result = new Dictionary<ParameterKey, object>(keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                var parameterKey = keys[i];
                if (!DefinitionsByParameterKey.ContainsKey(parameterKey))
                {
                    throw new ArgumentException(@"Parameter not found with key: " + parameterKey, nameof(parameters));
                }
                if (DoesMemoryBlockHaveParameters(parameterKey, LazyParameterState.Value.MemoryBanksByName))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"The '{parameterKey}' key is for a memory block that has parameters. Only parameter-less memory blocks have minimum values."));
                }

                result.Add(parameterKey, DefinitionFor(parameterKey).RawMinValue);
            }

            return result;
        }

        /// <summary>
        /// Typed minimum for one key; a wrong T gives a null definition and the MinValue access
        /// fails.
        /// </summary>
        public T GetMinValueFor<T>(ParameterKey key)
        {
            if (!DefinitionsByParameterKey.ContainsKey(key))
            {
                throw new ArgumentException(@"Parameter not found with key: " + key, nameof(key));
            }
            if (DoesMemoryBlockHaveParameters(key, LazyParameterState.Value.MemoryBanksByName))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The '{key}' key is for a memory block that has parameters. Only parameter-less memory blocks have minimum values."));
            }

            return DefinitionFor<T>(key).MinValue;
        }

        /// <summary>
        /// Same checks and shape as GetDefaultValuesFor, returning each definition's RawMaxValue.
        /// </summary>
        public IDictionary<ParameterKey, object> GetMaxValuesFor(IEnumerable<ParameterKey> parameters)
        {
            var keys = parameters.ToArray();
            var result = new Dictionary<ParameterKey, object>(keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                var parameterKey = keys[i];
                if (!DefinitionsByParameterKey.ContainsKey(parameterKey))
                {
                    throw new ArgumentException(@"Parameter not found with key: " + parameterKey, nameof(parameters));
                }
                if (DoesMemoryBlockHaveParameters(parameterKey, LazyParameterState.Value.MemoryBanksByName))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"The '{parameterKey}' key is for a memory block that has parameters. Only parameter-less memory blocks have maximum values."));
                }

                result.Add(parameterKey, DefinitionFor(parameterKey).RawMaxValue);
            }

            return result;
        }

        /// <summary>
        /// Typed maximum for one key, with the same checks as GetMaxValuesFor.
        /// </summary>
        public T GetMaxValueFor<T>(ParameterKey key)
        {
            if (!DefinitionsByParameterKey.ContainsKey(key))
            {
                throw new ArgumentException(@"Parameter not found with key: " + key, nameof(key));
            }
            if (DoesMemoryBlockHaveParameters(key, LazyParameterState.Value.MemoryBanksByName))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The '{key}' key is for a memory block that has parameters. Only parameter-less memory blocks have default values."));
            }

            return DefinitionFor<T>(key).MaxValue;
        }

        /// <summary>
        /// Block-level keys of blocks with parameters are rejected; any other block-level key
        /// yields 0 rather than the block definition's element count.
        /// </summary>
        public int ElementCountFor(ParameterKey key)
        {
            if (!DefinitionsByParameterKey.ContainsKey(key))
            {
                throw new ArgumentException(@"Parameter not found with key: " + key, nameof(key));
            }
            if (DoesMemoryBlockHaveParameters(key, LazyParameterState.Value.MemoryBanksByName))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"The '{key}' key is for a memory block that has parameters. Only parameter-less memory blocks have default values."));
            }

            return !key.IsMemoryBlock ? DefinitionFor(key).ElementCount : 0;
        }

        /// <summary>
        /// Turns a value into buffer segments through the key's definition. Range problems go to
        /// OnValueOutOfRange; any other failure is rethrown as InvalidOperationException naming the
        /// key and value.
        /// </summary>
        public IBufferSegment[] EncodeParameter(KeyValuePair<ParameterKey, object> parameterValue)
        {
            // The lookup sits outside the try, so an unknown key throws ArgumentException
            // unwrapped.
            ParameterDefinition definition = GetParameterDefinitionOrThrow(parameterValue.Key);
            try
            {
                return definition.EncodeValue(parameterValue.Value, OnValueOutOfRange);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                    "Could not set parameter {0} to value {1}", parameterValue.Key, parameterValue.Value), ex);
            }
        }

        /// <summary>
        /// Rounds a value to what the definition can represent. An unknown key throws
        /// ArgumentException, and this path wraps no other exception.
        /// </summary>
        public object QuantizeValue(ParameterKey parameter, object value)
        {
            return GetParameterDefinitionOrThrow(parameter).QuantizeValueAsObject(value, OnValueOutOfRange);
        }

        private ParameterDefinition GetParameterDefinitionOrThrow(ParameterKey parameter)
        {
            ParameterDefinition definition;
            if (!DefinitionsByParameterKey.TryGetValue(parameter, out definition))
            {
                throw new ArgumentException(@"Parameter definition not found for parameter: " + parameter, nameof(parameter));
            }
            return definition;
        }

        /// <summary>
        /// Bank names in dictionary order, which the language does not guarantee to match metadata
        /// order.
        /// </summary>
        public IEnumerable<string> MemoryBanks()
        {
            return MemoryBanksByName.Keys;
        }

        public int MemoryBankCount => MemoryBanksByName.Count;

        /// <summary>
        /// A null name throws; an unknown bank yields an empty list rather than an error.
        /// </summary>
        public IEnumerable<string> MemoryBlocksInMemoryBank(string memoryBank)
        {
            if (memoryBank == null)
            {
                throw new ArgumentNullException(nameof(memoryBank));
            }

            if (!MemoryBanksByName.ContainsKey(memoryBank))
            {
                return new string[] { };
            }

            // Block names of the bank in the order of its MemoryBlocks.
            return MemoryBanksByName[memoryBank].MemoryBlocks.Select(block => block.Name);
        }

        /// <summary>
        /// Returns every registered key, covering parameters, bit-indexed parts and block-level
        /// keys. Subclasses may narrow this.
        /// </summary>
        public virtual IEnumerable<ParameterKey> AvailableParameters()
        {
            return DefinitionsByParameterKey.Keys;
        }

        public int AvailableParameterCount => DefinitionsByParameterKey.Count;

        /// <summary>
        /// An unknown bank name returns 0, which cannot be told apart from a bank actually located
        /// at address 0.
        /// </summary>
        public uint MemoryBankAddress(string memoryBankName)
        {
            if (MemoryBanksByName.ContainsKey(memoryBankName))
            {
                return MemoryBanksByName[memoryBankName].Address;
            }

            return 0;
        }

        /// <summary>
        /// Unlike MemoryBankAddress, a null name is rejected explicitly; an unknown bank gives size
        /// 0.
        /// </summary>
        public int MemoryBankSizeInBytes(string memoryBankName)
        {
            if (memoryBankName == null)
            {
                throw new ArgumentNullException(nameof(memoryBankName));
            }

            if (MemoryBanksByName.ContainsKey(memoryBankName))
            {
                return (int)MemoryBanksByName[memoryBankName].SizeInBytes;
            }
            return 0;
        }

        /// <summary>
        /// Estimates the capacity for the definitions dictionary. Example: a mirrored block with 3
        /// parameters counts 3 * 2 + 1 = 7, and a block without parameters counts 1.
        /// </summary>
        private static int CountParameters(FirmwareMetadata metadata)
        {
            if (metadata?.MemoryBanks == null)
            {
                return 0;
            }

            int count = 0;
            foreach (var memoryBlock in metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks))
            {
                if (memoryBlock.HasParameters)
                {
                    // Mirrored blocks count twice, once per side; bit-indexed parameters are not
                    // counted.
                    count += memoryBlock.IsMirrored ? memoryBlock.Parameters.Count * 2 : memoryBlock.Parameters.Count;
                }
                // The extra one per block allows for a block-level key.
                ++count; // To cover actual block and no parameter case
            }

            return count;
        }

        /// <summary>
        /// Check whether a block has parameters given a lookup array of defined banks and blocks.
        /// </summary>
        /// <param name="blockKey">key of the block to check.</param>
        /// <returns>whether the block exists and has parameters</returns>
        private static bool DoesMemoryBlockHaveParameters(
            ParameterKey blockKey,
            Dictionary<string, MemoryBank> memoryBanksByName)
        {
            // Only block-level keys can refer to a block with parameters; parameter keys always
            // return false.
            if (blockKey.IsMemoryBlock)
            {
                // The bank indexer throws if the key's bank is unknown; callers check the key
                // exists in the definitions first, which implies its bank was registered.
                var memBlock = memoryBanksByName[blockKey.MemoryBank].MemoryBlocks.SingleOrDefault(
                    b => b.Name == blockKey.MemoryBlock);
                return memBlock != null && memBlock.HasParameters;
            }
            // A block name missing from the bank also ends as false through the null check above.
            return false;
        }
        #endregion
    }
}
