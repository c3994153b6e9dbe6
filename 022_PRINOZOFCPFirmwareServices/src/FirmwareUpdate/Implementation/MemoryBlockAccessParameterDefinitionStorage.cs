/*
 * Extends the shared parameter definition storage so that every key registered while the base
 * class builds its parameter state is also sorted into one of two lists: whole memory blocks or
 * individual parameters. Each overridden hook first delegates to the base, then records the
 * returned key or keys in the typed state. The public members read those lists through
 * LazyParameterState, whose value must be the nested typed state created here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
	public class MemoryBlockAccessParameterDefinitionStorage : ParameterDefinitionStorage
	{
		/// <summary>
		/// The cast only works because CreateEmptyParameterState returns the nested
		/// MemoryBlockAccessParameterState.
		/// </summary>
		private MemoryBlockAccessParameterState TypedParameterState => (MemoryBlockAccessParameterState) LazyParameterState.Value;

		public IEnumerable<ParameterKey> AvailableMemoryBlocks => TypedParameterState.AvailableMemoryBlocks;

		/// <summary>
		/// ToArray hands callers a copy, so later changes to the internal list do not show through
		/// the returned sequence.
		/// </summary>
		public override IEnumerable<ParameterKey> AvailableParameters() => TypedParameterState.AvailableParameters.ToArray();

		public IEnumerable<ParameterKey> AvailableMemoryBlocksInMemoryBank(string memoryBank)
		{
			// Throws on a null or whitespace bank name. The Where filter runs only when the result
			// is enumerated, and matches bank names by exact, case-sensitive string equality.
			memoryBank.ThrowIfNullOrWhiteSpace(nameof(memoryBank));
			return AvailableMemoryBlocks.Where(key => key.MemoryBank == memoryBank);
		}

		public MemoryBlockAccessParameterDefinitionStorage(FirmwareMetadata metadata, ICategorizedLogger logger, IApplicationCache applicationCache, string useCaseName, bool useCache = false) : base(metadata, logger, applicationCache, useCaseName, useCache)
		{
		}

		public MemoryBlockAccessParameterDefinitionStorage(IFirmwareMetadataProvider metadataProvider, PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion firmwareConfiguration, ICategorizedLogger logger, IApplicationCache applicationCache, string useCaseName, bool useCache = false) : base(metadataProvider, firmwareConfiguration, logger, applicationCache, useCaseName, useCache)
		{
		}

		protected override ParameterState CreateEmptyParameterState() => new MemoryBlockAccessParameterState();

		/// <summary>
		/// Registers the whole memory block, together with its optional mirror, through the base
		/// AddMemoryBlockToParameterStore rather than adding individual parameters.
		/// </summary>
		protected override void InitializeMemoryBlockAccess(MemoryBank memoryBank, MemoryBlock memoryBlock, Tuple<MemoryBank, MemoryBlock> mirror, ParameterState parameterState)
		{
			AddMemoryBlockToParameterStore(memoryBank, memoryBlock, mirror, parameterState);
		}

		protected override ParameterKey AddToParameterStore(string bankName, string blockName, string parameterName, bool isVolatile, ParameterDefinition parameterDefinition, ParameterState parameterState)
		{
			var parameterKey = base.AddToParameterStore(bankName, blockName, parameterName, isVolatile, parameterDefinition, parameterState);
			var typedState = (MemoryBlockAccessParameterState) parameterState;

			// A null parameter name marks a block-level key. An empty name still counts as a
			// parameter here, whereas the mirrored path treats empty like null.
			if (parameterName == null)
			{
				typedState.AvailableMemoryBlocks.Add(parameterKey);
			}
			else
			{
				typedState.AvailableParameters.Add(parameterKey);
			}

			return parameterKey;
		}

		protected override MirroredParameterPair AddMirroredParameterDefinitionToParameterStore(string parameterName, MemoryBank volatileBank, MemoryBank nonVolatileBank, MemoryBlock volatileBlock, MemoryBlock nonVolatileBlock, ParameterDefinition volatileDefinition, ParameterDefinition nonVolatileDefinition, ParameterState parameterState)
		{
			var mirroredParameterKey = base.AddMirroredParameterDefinitionToParameterStore(parameterName, volatileBank, nonVolatileBank, volatileBlock, nonVolatileBlock, volatileDefinition, nonVolatileDefinition, parameterState);
			var typedState = (MemoryBlockAccessParameterState) parameterState;

			if (string.IsNullOrEmpty(parameterName))
			{
				// AddRange records every key the mirrored pair yields, so a mirrored block or
				// parameter contributes more than one entry to the list.
				typedState.AvailableMemoryBlocks.AddRange(mirroredParameterKey);
			}
			else
			{
				typedState.AvailableParameters.AddRange(mirroredParameterKey);
			}

			return mirroredParameterKey;
		}

		/// <summary>
		/// Holds the two key lists next to the base state, so they are built and cached together
		/// with it.
		/// </summary>
		private class MemoryBlockAccessParameterState : ParameterState
		{
			public readonly List<ParameterKey> AvailableMemoryBlocks = new List<ParameterKey>();
			public readonly List<ParameterKey> AvailableParameters = new List<ParameterKey>();
		}
	}
}
