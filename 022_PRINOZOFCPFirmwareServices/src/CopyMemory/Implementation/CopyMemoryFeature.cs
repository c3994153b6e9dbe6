using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.CopyMemory.Implementation
{
	/// <summary>
	/// Handles copy of memory by issuing to firmware; throws exceptions if there is a failure
	/// </summary>
	public class CopyMemoryFeature : ICopyMemoryFeature
	{
		private readonly FirmwareMetadata _firmwareMetadata;
		private readonly ICopyMemoryCommand _copyCommand;

		/// <summary>
		/// Constructor to instantiate a new <see cref="CopyMemoryFeature"/>
		/// </summary>
		/// <param name="firmwareMetadata">Contains memory information such as address and sizes</param>
		/// <param name="copyCommand">The SSI command to be issued for copy request</param>
		public CopyMemoryFeature(FirmwareMetadata firmwareMetadata, ICopyMemoryCommand copyCommand)
		{
			_firmwareMetadata = firmwareMetadata;
			_copyCommand = copyCommand;
		}

		/// <summary>
		/// Instructs firmware to copy memory from <see cref="MemoryIdentifier"/> <paramref name="sourceMemoryBlock"/> to
		/// <see cref="MemoryIdentifier"/> <paramref name="targetMemoryBlock"/>
		/// </summary>
		/// <param name="sourceMemoryBlock">Name of a memory source from firmware <see cref="FirmwareMetadata"/></param>
		/// <param name="targetMemoryBlock">Name of a memory target from firmware <see cref="FirmwareMetadata"/></param>
		/// <exception cref="ArgumentException">Thrown if memory block is not found in firmware metadata</exception>
		public void CopyMemory(string sourceMemoryBlock, string targetMemoryBlock)
		{
			// Block lookup happens inside this call, so an unknown name throws ArgumentException
			// there before any command is issued.
			if (IsCopySupported(sourceMemoryBlock, targetMemoryBlock) == false)
			{
				throw new ArgumentException($"Copy between memory blocks {sourceMemoryBlock} and {targetMemoryBlock} is not supported");
			}

			var sourceMemoryMapping = GetMemoryTuple(sourceMemoryBlock);
			var targetMemoryMapping = GetMemoryTuple(targetMemoryBlock);

			var sourceMemoryBank = MemoryIdentifier.ByName(sourceMemoryMapping.MemoryBank.Name);
			var targetMemoryBank = MemoryIdentifier.ByName(targetMemoryMapping.MemoryBank.Name);

			// Byte count is BytesPerWord times SizeInWords; for example, 2 bytes per word times 64
			// words gives 128 bytes. Convert.ToInt32 throws OverflowException for values beyond
			// Int32.
			var count = Convert.ToInt32(sourceMemoryMapping.MemoryBlock.BytesPerWord * sourceMemoryMapping.MemoryBlock.SizeInWords);
			var sourceOffset = Convert.ToInt32(sourceMemoryMapping.MemoryBlock.Offset);
			// Only the source size is used for the count; the earlier check requires the target
			// block to have the same bit size.
			var targetOffset = Convert.ToInt32(targetMemoryMapping.MemoryBlock.Offset);

			_copyCommand.CopyMemory(sourceMemoryBank, sourceOffset, targetMemoryBank, targetOffset, count);
		}

		/// <summary>
		/// Determines if copy from <paramref name="sourceMemoryBank"/> to <paramref name="targetMemoryBank"/> is supported by firmware
		/// </summary>
		/// <param name="sourceMemoryBank">A source memory</param>
		/// <param name="targetMemoryBank">A target memory</param>
		/// <returns>true if supported; otherwise false</returns>
		public bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
		{
			// A bank name that MemoryIdentifier.ByName cannot resolve can arrive here as null, and
			// this reports it as unsupported rather than throwing.
			if (sourceMemoryBank is null || targetMemoryBank is null)
			{
				return false;
			}

			return _copyCommand.IsCopySupported(sourceMemoryBank, targetMemoryBank);
		}

		/// <summary>
		/// Determines if copy from <paramref name="sourceMemoryBlock"/> to <paramref name="targetMemoryBlock"/> is supported by firmware
		/// </summary>
		/// <param name="sourceMemoryBlock">Name of a memory source from firmware <see cref="FirmwareMetadata"/></param>
		/// <param name="targetMemoryBlock">Name of a memory target from firmware <see cref="FirmwareMetadata"/></param>
		/// <returns>true if supported; otherwise false</returns>
		public bool IsCopySupported(string sourceMemoryBlock, string targetMemoryBlock)
		{
			// GetMemoryTuple throws for unknown or blank names, so this check can throw instead of
			// returning false.
			var sourceMemoryMapping = GetMemoryTuple(sourceMemoryBlock);
			var targetMemoryMapping = GetMemoryTuple(targetMemoryBlock);

			if (sourceMemoryMapping.MemoryBlock is null || targetMemoryMapping.MemoryBlock is null)
			{
				return false;
			}

			// Sizes are compared in bits, so blocks with different word widths still match when
			// their totals agree. For example, 16 bits by 8 words and 8 bits by 16 words both give
			// 128 bits.
			var sourceBlockSize = sourceMemoryMapping.MemoryBlock.BitsPerWord * sourceMemoryMapping.MemoryBlock.SizeInWords;
			var targetBlockSize = targetMemoryMapping.MemoryBlock.BitsPerWord * targetMemoryMapping.MemoryBlock.SizeInWords;

			if (sourceBlockSize != targetBlockSize)
			{
				return false;
			}

			var source = MemoryIdentifier.ByName(sourceMemoryMapping.MemoryBank.Name);
			var target = MemoryIdentifier.ByName(targetMemoryMapping.MemoryBank.Name);

			return IsCopySupported(source, target);
		}

		/// <summary>
		/// Returns the first block with that name across banks, in metadata order; a name repeated
		/// in a later bank is never reached.
		/// </summary>
		private (MemoryBank MemoryBank, MemoryBlock MemoryBlock) GetMemoryTuple(string memoryBlockName)
		{
			memoryBlockName.ThrowIfNullOrWhiteSpace(nameof(memoryBlockName));

			foreach (var memoryBank in _firmwareMetadata.MemoryBanks)
			{
				var memoryBlock = memoryBank.MemoryBlocks.FirstOrDefault(x => x.Name == memoryBlockName);
				if (memoryBlock is not null)
				{
					return (memoryBank, memoryBlock);
				}
			}

			throw new ArgumentException($"Memory block with name {memoryBlockName} was not found in firmware configuration version {_firmwareMetadata.FirmwareConfigurationVersion}");
		}
	}
}
