using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterExpressions;
using PRINOZO.FCP.Parameters.ParameterProjection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;


namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
	/// <summary>
	/// A specialized <see cref="IDigitalParameterAccess"/> instance for working with <see cref="MemoryIdentifier.FlexDataControl1"/> and other memory blocks.
	/// </summary>
	/// <seealso cref="DigitalParameterAccess" />
	public class MemoryBlockAndParameterAccess : DigitalParameterAccess, IMemoryBlockAndParameterAccess
	{
		/// <summary>
		/// Creates a new <see cref="MemoryBlockAndParameterAccess"/> instance for the given <paramref name="parameterAccessConfiguration"/>.
		/// </summary>
		/// <param name="parameterAccessConfiguration">The <see cref="IDigitalParameterAccessConfiguration"/> to use.</param>
		/// <param name="logger">The <see cref="ICategorizedLogger"/> to use for providing logging context.</param>
		/// <param name="overrideFirmwareMetadataProvider">The explicit <see cref="IFirmwareMetadataProvider"/> to use for overriding the one specified in the parameter config or <see langword="null"/> to use the one specified in the parameter access configuration.</param>
		/// <param name="applicationCache">The <see cref="IApplicationCache"/> to use or <see langword="null"/> to use <see cref="ApplicationCache.Common"/>.</param>
		/// <param name="useCaseName">The use case name of the <see cref="IParameterDefinitionStorage"/> instance to use.</param>
		/// <param name="useParameterDefinitionCache">if set to <see langword="true" /> the <see cref="IParameterDefinitionStorage"/> will be loading using the <see cref="IApplicationCache"/>.</param>
		/// <param name="conflictResolverFactory">The factory for getting <see cref="IParameterNameConflictResolver"/> instances. Use this to change the plain <see cref="NameResolvers.IParameterNameResolver"/> used in the <see cref="ParameterMapping.IParameterMap"/></param>
		/// <param name="quantizer">The <see cref="IDigitalParameterValuesQuantizer"/> to use or <see langword="null"/> to use a default instance.</param>
		/// <param name="firmwareConfigVersion">The semantic firmware version to use for the parameter store or <see langword="null"/> to infer the version from the instrument.</param>
		/// <returns>
		/// The created <see cref="MemoryBlockAndParameterAccess"/> instance.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="parameterAccessConfiguration"/> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="logger"/> is <see langword="null" />.</exception>
		public static MemoryBlockAndParameterAccess Create(
			IDigitalParameterAccessConfiguration parameterAccessConfiguration,
			ICategorizedLogger logger,
			IFirmwareMetadataProvider overrideFirmwareMetadataProvider = null,
			IApplicationCache applicationCache = null,
			string useCaseName = nameof(MemoryBlockAndParameterAccess),
			bool useParameterDefinitionCache = false,
			IParameterNameConflictResolverFactory conflictResolverFactory = null,
			IDigitalParameterValuesQuantizer quantizer = null,
			FirmwareConfigurationVersion firmwareConfigVersion = null)
		{
			// Both checks run before anything else, so a null argument fails here and not partway
			// through building the storage and map.
			parameterAccessConfiguration.ThrowIfNull(nameof(parameterAccessConfiguration));
			logger.ThrowIfNull(nameof(logger));

			var protocol = parameterAccessConfiguration.Protocol;
			var firmwareMetadataProvider = overrideFirmwareMetadataProvider ?? parameterAccessConfiguration.FirmwareMetadataProvider;
			var nameResolver = parameterAccessConfiguration.ParameterNameResolver;

			// An explicit version skips the instrument round trip; with none given, the version is
			// read from the device over the protocol, so the instrument must be reachable at this
			// point.
			var instrumentFirmwareConfigVersion = firmwareConfigVersion ?? protocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersion();
			var definitionStorage = new MemoryBlockAccessParameterDefinitionStorage(firmwareMetadataProvider,
				instrumentFirmwareConfigVersion,
				logger,
				applicationCache ?? ApplicationCache.Common, useCaseName, useParameterDefinitionCache);

			// The default resolver factory is built on the same protocol, so dual-image name
			// conflicts resolve against the connected instrument.
			conflictResolverFactory = conflictResolverFactory ?? new DefaultParameterNameConflictResolverFactory(protocol);
			// The resolver is built from the memory-block storage, and the same instance is passed
			// to both the map context and the configuration, so the map and the base class resolve
			// duplicate names the same way.
			var conflictResolver = conflictResolverFactory.CreateConflictResolver(definitionStorage);
			var parameterMapCreationContext = new ParameterMapCreationContext(definitionStorage,
				nameResolver,
				logger.ParentLogger,
				conflictResolver);
			var parameterMap = (IParameterMap) parameterAccessConfiguration.ParameterMapFactory.CreateComponent(parameterMapCreationContext);

			var parameterExpressionEvaluator = new ParameterExpressionEvaluator(parameterMap);

			var bufferManager = new RangeReadingBufferManager(definitionStorage, protocol, logger);

			var parameterProjectionProvider = new ParameterProjectionProvider(bufferManager, parameterMap);

			var configuration = new DigitalParameterAccessConfiguration(protocol,
				firmwareMetadataProvider,
				nameResolver,
				parameterAccessConfiguration.ValueTranslatorFactory,
				parameterAccessConfiguration.ParameterMapFactory,
				conflictResolver);


			// Custom translations are created only after the access object exists, because they
			// take the access object itself; until the assignment below, CustomTranslations is
			// unset.
			var parameterAccess = new MemoryBlockAndParameterAccess(configuration,
				parameterMap,
				parameterExpressionEvaluator,
				bufferManager,
				parameterProjectionProvider,
				definitionStorage,
				logger);

			var customTranslations = CreateCustomTranslations(protocol,
				logger,
				parameterAccess,
				bufferManager,
				parameterAccessConfiguration.ValueTranslatorFactory,
				instrumentFirmwareConfigVersion);

			// This assignment must come before any member that denormalizes parameters, such as
			// ParametersForMemoryBlocks or NonVolatileParameters, is used.
			parameterAccess.CustomTranslations = customTranslations;

			// The default quantizer reads values through this instance with a lambda, so those
			// reads happen lazily, after construction has finished.
			parameterAccess.Quantizer = quantizer ?? new DigitalParameterValuesQuantizer(parameterMap, customTranslations, definitionStorage, parameterIds => parameterAccess.ReadValues(parameterIds));

			return parameterAccess;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryBlockAndParameterAccess"/> class.
		/// </summary>
		/// <param name="configuration">The <see cref="DigitalParameterAccessConfiguration" />.</param>
		/// <param name="parameterMap">The <see cref="IParameterMap" />.</param>
		/// <param name="parameterExpressionEvaluator">The <see cref="ParameterExpressionEvaluator" />.</param>
		/// <param name="bufferManager">The <see cref="IBufferManager" />.</param>
		/// <param name="parameterProjectionProvider">The <see cref="IParameterProjectionProvider" />.</param>
		/// <param name="definitionStorage">The <see cref="MemoryBlockAccessParameterDefinitionStorage" />.</param>
		/// <param name="logger">The <see cref="ICategorizedLogger"/> to use for providing log context.</param>
		/// <exception cref="ArgumentNullException"><paramref name="parameterExpressionEvaluator" /> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="definitionStorage" /> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="logger" /> is <see langword="null" />.</exception>
		protected MemoryBlockAndParameterAccess(DigitalParameterAccessConfiguration configuration,
			IParameterMap parameterMap,
			ParameterExpressionEvaluator parameterExpressionEvaluator,
			IBufferManager bufferManager,
			IParameterProjectionProvider parameterProjectionProvider,
			MemoryBlockAccessParameterDefinitionStorage definitionStorage,
			ICategorizedLogger logger)
			: base(configuration,
				parameterMap,
				parameterExpressionEvaluator,
				bufferManager,
				parameterProjectionProvider,
				definitionStorage,
				logger,
				null)
		{
			// A typed copy of the storage is kept because this class needs the members specific to
			// memory blocks, such as AvailableMemoryBlocks and DualImageBlockRelationships.
			_definitionStorage = definitionStorage;
		}

		#region Private Fields
		/// <summary>
		/// The <see cref="MemoryBlockAccessParameterDefinitionStorage"/>.
		/// </summary>
		private readonly MemoryBlockAccessParameterDefinitionStorage _definitionStorage;
		/// <summary>
		/// The list of Eeprom memory blocks.
		/// </summary>
		private ParameterIdentifier[] _eepromMemoryBlocks;

		/// <summary>
		/// The list of non volatile memory blocks.
		/// </summary>
		private ParameterIdentifier[] _nonVolatileMemoryBlocks;

		/// <summary>
		/// The Dual Image Block relationships.
		/// </summary>
		private Dictionary<ParameterIdentifier, ParameterIdentifier> _dualImageBlockRelationships;

		/// <summary>
		/// The non volative parameters.
		/// </summary>
		private ParameterIdentifier[] _nonVolatileParameters;

		/// <summary>
		/// The available digital parameters.
		/// </summary>
		private ParameterIdentifier[] _availableParameters;

		#endregion Private Fields
		#region IMemoryBlockAndParameterAccess Members

		/// <summary>
		/// Gets the <see cref="IBufferManager"/> for this instance.
		/// </summary>
		/// <value>
		/// The <see cref="IBufferManager"/> for this instance.
		/// </value>
		public IBufferManager BufferManager => BufferManagerProtected;

		/// <summary>
		/// Gets the list of <see cref="MemoryIdentifier.FlexDataControl1"/> supported memory blocks supported by the <see cref="InstrumentEndpoint" />.
		/// </summary>
		/// <value>
		/// The list of <see cref="MemoryIdentifier.FlexDataControl1"/> supported memory blocks supported by the <see cref="InstrumentEndpoint" />.
		/// </value>
		public IEnumerable<ParameterIdentifier> AvailableMemoryBlocks
		{
			// Distinct is needed because several storage keys, for example a volatile and a
			// non-volatile copy of one block, can map to the same identifier. This result is not
			// cached and is rebuilt on every access.
			get { return _definitionStorage.AvailableMemoryBlocks.Select(key => ParameterMap[key]).Distinct(); }
		}

		/// <summary>
		/// Gets <see cref="MemoryIdentifier.FlexDataControl1"/> the list of Eeprom <see cref="AvailableMemoryBlocks"/>.
		/// </summary>
		/// <value>
		/// The <see cref="MemoryIdentifier.FlexDataControl1"/> Eeprom <see cref="AvailableMemoryBlocks"/>.
		/// </value>
		public IEnumerable<ParameterIdentifier> EepromMemoryBlocks
		{
			get
			{
				// Computed once and then cached. The bank check is an exact string comparison with
				// the Eeprom name.
				_eepromMemoryBlocks = _eepromMemoryBlocks ?? _definitionStorage.AvailableMemoryBlocks
					.Where(block => block.MemoryBank == MemoryIdentifier.Eeprom.Name)
					.Select(key => ParameterMap[key]).ToArray();

				return _eepromMemoryBlocks;
			}
		}

		/// <summary>
		/// Gets <see cref="MemoryIdentifier.FlexDataControl1"/> the list of Non-Volatile <see cref="AvailableMemoryBlocks"/>.
		/// </summary>
		/// <value>
		/// The <see cref="MemoryIdentifier.FlexDataControl1"/> Non-Volatile <see cref="AvailableMemoryBlocks"/>.
		/// </value>
		public IEnumerable<ParameterIdentifier> NonVolatileMemoryBlocks
		{
			get
			{
				// A block counts as non-volatile when its bank name matches any bank in
				// AllSsiNonVolatile. Unlike AvailableMemoryBlocks, duplicates are not removed
				// here.
				_nonVolatileMemoryBlocks = _nonVolatileMemoryBlocks ?? _definitionStorage.AvailableMemoryBlocks
					.Where(block => MemoryIdentifier.AllSsiNonVolatile.Any(bank => bank.Name == block.MemoryBank))
					.Select(key => ParameterMap[key]).ToArray();

				return _nonVolatileMemoryBlocks;
			}
		}

		/// <summary>
		/// Gets <see cref="MemoryIdentifier.FlexDataControl1"/> the dual image definition for <see cref="AvailableMemoryBlocks"/>.
		/// </summary>
		/// <value>
		/// The <see cref="MemoryIdentifier.FlexDataControl1"/> dual image <see cref="AvailableMemoryBlocks"/>.
		/// </value>
		public Dictionary<ParameterIdentifier, ParameterIdentifier> DualImageBlockRelationships
		{
			get
			{
				if (_dualImageBlockRelationships == null)
				{
					// Built once on first access. ToDictionary throws if two relationships yield
					// equal identifiers as keys.
					_dualImageBlockRelationships = _definitionStorage.DualImageBlockRelationships.ToDictionary(r => new ParameterIdentifier(r.Key), r => new ParameterIdentifier(r.Value));
				}

				return _dualImageBlockRelationships;
			}
		}

		/// <summary>
		/// Gets the full list of parameters available within <paramref name="memoryBlocks" />.
		/// </summary>
		/// <param name="memoryBlocks">The list of Memory Blocks to retrieve the given Parameters for.</param>
		/// <returns>
		/// The parameters available within the <paramref name="memoryBlocks" />.
		/// </returns>
		/// <exception cref="ArgumentException">If <paramref name="memoryBlocks"/> do not exist as a memory block.</exception>
		public IEnumerable<ParameterIdentifier> ParametersForMemoryBlocks(IEnumerable<ParameterIdentifier> memoryBlocks)
		{
			// The input is materialized once because it is enumerated twice on the next line.
			var blockArray = memoryBlocks.ToArray();

			// Nested blocks are added to the requested ones, so asking for a super block also
			// returns the parameters of every block it contains. An unknown block throws from
			// GetMemoryBlocksContainedIn.
			memoryBlocks = blockArray.Union(blockArray.SelectMany(GetMemoryBlocksContainedIn));
			// Parameters are grouped by block name. A block with no parameters yields an empty
			// group rather than an error.
			var parameterKeysByBlock = _definitionStorage.AvailableParameters().ToLookup(param=> param.MemoryBlock);

			IEnumerable<ParameterIdentifier> parameters = memoryBlocks.Distinct()
				.Select(block => block.Name)
				.SelectMany(blockName => parameterKeysByBlock[blockName])
				.Select(key => ParameterMap[key]);

			// denormalize to get Details for any normalized parameters specified
			return CustomTranslations.DenormalizeParameters(parameters);
		}

		/// <summary>
		/// Determines which other memory blocks are contained within the memory defined by <paramref name="superMemoryBlock" />.
		/// </summary>
		/// <param name="superMemoryBlock">Memory block.</param>
		/// <returns>
		/// List of memory blocks contained within <paramref name="superMemoryBlock" />.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">if <paramref name="superMemoryBlock"/> is not a memory block that is not supported acording to <see cref="AvailableMemoryBlocks"/>.</exception>
		public IEnumerable<ParameterIdentifier> GetMemoryBlocksContainedIn(ParameterIdentifier superMemoryBlock)
		{
			// Only blocks in AvailableMemoryBlocks are accepted. Any other identifier throws here
			// before any address lookup is attempted.
			if (!(AvailableMemoryBlocks.Contains(superMemoryBlock)))
			{
				throw new ArgumentOutOfRangeException(nameof(superMemoryBlock), superMemoryBlock, "Invalid memory block");
			}

			var memoryBlockAddress = GetMemoryBlockByteAddress(superMemoryBlock);
			var memoryBlockSize = GetMemoryBlockByteSize(superMemoryBlock);
			// Address, size and bank all come from the non-volatile location of the block, because
			// the default is preferVolatile false.
			var bankName = GetMemoryBankForMemoryBlock(superMemoryBlock);

			// need to define where the memory block that's contained lives within the memory block.
			// The block memory address space is evaluated to know where it is contained
			return AvailableMemoryBlocks
				.Where(block =>
					!block.Equals(superMemoryBlock) &&
					GetMemoryBankForMemoryBlock(block) == bankName)
				.Where(block =>
				{
					// Each candidate is looked up again every time the result is enumerated, since
					// the query is deferred.
					var blockAddress = GetMemoryBlockByteAddress(block);
					var blockSize = GetMemoryBlockByteSize(block);

					// if the block address resides within the definition block, and the full size of the block is contained within the definition block then we have a winner
					return
						blockAddress >= memoryBlockAddress &&
						blockAddress + blockSize <= memoryBlockAddress + memoryBlockSize;
				});
		}

		/// <summary>
		/// Gets <see cref="MemoryIdentifier.FlexDataControl1"/> the list of Non-Volatile <see cref="AvailableParameters" />.
		/// </summary>
		/// <value>
		/// The <see cref="MemoryIdentifier.FlexDataControl1"/> Non-Volatile <see cref="AvailableParameters" />.
		/// </value>
		public IEnumerable<ParameterIdentifier> NonVolatileParameters
		{
			get
			{
				if (_nonVolatileParameters == null)
				{
					var parameterKeysByBank = _definitionStorage.AvailableParameters()
						.ToLookup(param => param.MemoryBank);

					// The order follows AllSsiNonVolatile and then the storage order within each
					// bank. The result is computed once and cached.
					var parameters = MemoryIdentifier.AllSsiNonVolatile
						.SelectMany(bank => parameterKeysByBank[bank.Name])
						.Select(key => ParameterMap[key]);

					// denormalize to get Details for any normalized parameters specified
					_nonVolatileParameters = CustomTranslations.DenormalizeParameters(parameters).ToArray();
				}

				return _nonVolatileParameters;
			}
		}

		/// <summary>
		/// Gets the list of available parameters <see cref="MemoryIdentifier.FlexDataControl1"/> and excluding the <see cref="AvailableMemoryBlocks"/>.
		/// </summary>
		/// <value>
		/// The <see cref="MemoryIdentifier.FlexDataControl1"/> available parameters.
		/// </value>
		public IEnumerable<ParameterIdentifier> AvailableParametersExcludingMemoryBlocks
		{
			get
			{
				// Normalize parameters list, so that getting associated DetailedParameters always returns them in the same order (to account for undeterministic order stored in keyvaluepairs otherwise)
				if (_availableParameters == null)
				{
					// Distinct keeps only the first occurrence of each identifier. The
					// denormalized array is cached so that later calls return the same order.
					IEnumerable<ParameterIdentifier> parameters = _definitionStorage.AvailableParameters()
						.Select(key => ParameterMap[key]).Distinct();

					_availableParameters = CustomTranslations.DenormalizeParameters(parameters).ToArray();
				}

				return _availableParameters;
			}
		}

		/// <summary>
		/// Writes the given <paramref name="memoryBlockValues"/> to the <see cref="MemoryIdentifier.FlexDataControl1"/> buffer.
		/// </summary>
		/// <param name="memoryBlockValues">An <see cref="InstrumentValues{TMemoryBlockIdentifier,T}" /> collection of memory blocks mapped to the data to write to each block.</param>
		/// <param name="mirroredParameterOption">Which side to write to, volatile vs. non-volatile.</param>
		public void WriteMemoryBlocks(DigitalInstrumentValues memoryBlockValues, MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable)
		{
			// The lock is on the shared buffer manager, so concurrent writes through other users
			// of that same object are serialized.
			lock (BufferManagerProtected)
			{
				foreach (var pair in memoryBlockValues)
				{
					// Byte data that is not already endianness-aware is treated as big-endian words of the block's size. Any
					// value that is not a byte sequence fails the cast below.
					var data = pair.Value as EndiannessAwareByteArray;

					if (data == null)
					{
						data = new EndiannessAwareByteArray((IEnumerable<byte>) pair.Value, _definitionStorage.DefinitionFor<EndiannessAwareByteArray>(ParameterMap[pair.Key].PreferNonVolatile).MinValue.WordSize, Endianness.BigEndian);
					}

					var blockKey = ParameterMap[pair.Key];

					var blocksToWrite = new List<ParameterKey>();

					switch (mirroredParameterOption)
					{
						case MirroredParameterOption.MirrorToBothWhenAvailable:
							// Both mirrors are added: the key is enumerated as its individual
							// locations, so the same data is written to every copy of the block.
							blocksToWrite.AddRange(blockKey);
							break;
						case MirroredParameterOption.PreferNonVolatile:
							blocksToWrite.Add(blockKey.PreferNonVolatile);
							break;
						case MirroredParameterOption.PreferVolatile:
							blocksToWrite.Add(blockKey.PreferVolatile);
							break;
						default:
							// Any value outside the three handled options throws before anything
							// is written for this block, but blocks written earlier in the loop
							// stay written.
							throw new InvalidEnumArgumentException(nameof(mirroredParameterOption), (int) mirroredParameterOption, mirroredParameterOption.GetType());
					}

					foreach (var block in blocksToWrite)
					{
						BufferManager.WriteMemoryBlock(block, data);
					}
				}
			}
		}

		/// <summary>
		/// Gets the byte address of the <see cref="MemoryIdentifier.FlexDataControl1"/> memory <paramref name="memoryBlock" />.
		/// </summary>
		/// <param name="memoryBlock">The memory block to get the address for.</param>
		/// <param name="preferVolatile">indicates if the preferred parameter location should be volatile, else non-volatile.</param>
		/// <returns>Memory block address.</returns>
		/// <exception cref="KeyNotFoundException"><paramref name="memoryBlock" /> is not a valid memory block identifier.</exception>
		public int GetMemoryBlockByteAddress(ParameterIdentifier memoryBlock, bool preferVolatile = false)
		{
			var param = ParameterMap[memoryBlock];

			// The location is chosen first, and then the offset is read from that copy's
			// definition. The volatile and non-volatile copies can sit at different offsets.
			return _definitionStorage.DefinitionFor(preferVolatile ? param.PreferVolatile : param.PreferNonVolatile).ByteOffset;
		}

		/// <summary>
		/// Gets the byte size of a <see cref="MemoryIdentifier.FlexDataControl1"/> memory <paramref name="memoryBlock" />.
		/// </summary>
		/// <param name="memoryBlock">The memory block to get the size for.</param>
		/// <param name="preferVolatile">indicates if the preferred parameter location should be volatile, alse non-volatile.</param>
		/// <returns>Memory block size.</returns>
		/// <exception cref="KeyNotFoundException"><paramref name="memoryBlock" /> is not a valid memory block identifier.</exception>
		public int GetMemoryBlockByteSize(ParameterIdentifier memoryBlock, bool preferVolatile = false)
		{
			var param = ParameterMap[memoryBlock];

			return _definitionStorage.DefinitionFor(preferVolatile ? param.PreferVolatile : param.PreferNonVolatile).ByteSize;
		}

		/// <summary>
		/// Gets the instrument memory bank that the <paramref name="memoryBlock"/> points to.
		/// </summary>
		/// <param name="memoryBlock">The memory block to get the memory bank for.</param>
		/// <param name="preferVolatile">indicates if the preferred parameter location should be volatile, alse non-volatile.</param>
		/// <returns>Memory bank name.</returns>
		/// <exception cref="KeyNotFoundException"> if <paramref name="memoryBlock" /> does not identify a memory block.</exception>
		public string GetMemoryBankForMemoryBlock(ParameterIdentifier memoryBlock, bool preferVolatile = false)
		{
			var key = ParameterMap[memoryBlock];

			// The bank name comes straight from the chosen key, and the storage is not consulted.
			return (preferVolatile ? key.PreferVolatile : key.PreferNonVolatile).MemoryBank;
		}

		/// <summary>
		/// Gets the memory blocks within the given memory bank; this funciton is case insensitive.
		/// </summary>
		/// <param name="memoryBank">The memory bank to retrieve the <see cref="MemoryIdentifier.FlexDataControl1"/> block identifiers for.</param>
		/// <returns>The list of memory block identifiers that exist within the given memory bank.</returns>
		public IEnumerable<ParameterIdentifier> GetMemoryBlocksContainedInMemoryBank(MemoryIdentifier memoryBank)
		{
			// The match is an exact ordinal string comparison with memoryBank.Name.
			return AvailableMemoryBlocks.Where(block => GetMemoryBankForMemoryBlock(block) == memoryBank.Name);
		}

		#endregion
	}
}
