/*
 * Extends digital parameter access with memory-block views: the available blocks, the blocks in
 * EEPROM and non-volatile memory, pairings between dual-image blocks, and the mapping from blocks
 * to the parameters they hold. Blocks are named by ParameterIdentifier, the same type used for
 * parameters. Those identifiers flow into the layout queries for byte address, byte size and
 * memory bank, and into WriteMemoryBlocks.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterExpressions;
using PRINOZO.FCP.Parameters.ParameterProjection;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    public interface IMemoryBlockAndParameterAccess : IDigitalParameterAccess
    {
        IBufferManager BufferManager { get; }
        IEnumerable<ParameterIdentifier> AvailableMemoryBlocks { get; }
        IEnumerable<ParameterIdentifier> EepromMemoryBlocks { get; }
        IEnumerable<ParameterIdentifier> NonVolatileMemoryBlocks { get; }
        /// <summary>
        /// Exposed as a mutable Dictionary rather than a read-only view, so callers receive an
        /// object they can change; each key block maps to one related block.
        /// </summary>
        Dictionary<ParameterIdentifier, ParameterIdentifier> DualImageBlockRelationships { get; }
        /// <summary>
        /// Goes from a group of memory blocks to parameter identifiers, whereas
        /// GetMemoryBlocksContainedIn goes from one block to the blocks nested inside it.
        /// </summary>
        IEnumerable<ParameterIdentifier> ParametersForMemoryBlocks(IEnumerable<ParameterIdentifier> memoryBlocks);
        IEnumerable<ParameterIdentifier> GetMemoryBlocksContainedIn(ParameterIdentifier superMemoryBlock);
        IEnumerable<ParameterIdentifier> NonVolatileParameters { get; }
        IEnumerable<ParameterIdentifier> AvailableParametersExcludingMemoryBlocks { get; }
        /// <summary>
        /// The mirroring option defaults to MirrorToBothWhenAvailable, so a caller that omits it
        /// gets that behaviour.
        /// </summary>
        void WriteMemoryBlocks(DigitalInstrumentValues memoryBlockValues, MirroredParameterOption mirroredParameterOption = MirroredParameterOption.MirrorToBothWhenAvailable);
        /// <summary>
        /// Address, size and bank all take the same optional preferVolatile flag, which defaults to
        /// false. Pass the same value to each so the three results describe one block location.
        /// </summary>
        int GetMemoryBlockByteAddress(ParameterIdentifier memoryBlock, bool preferVolatile = false);
        int GetMemoryBlockByteSize(ParameterIdentifier memoryBlock, bool preferVolatile = false);
        string GetMemoryBankForMemoryBlock(ParameterIdentifier memoryBlock, bool preferVolatile = false);
        /// <summary>
        /// Looks up by MemoryIdentifier, while GetMemoryBankForMemoryBlock returns the bank as a
        /// string, so callers move between the two types themselves.
        /// </summary>
        IEnumerable<ParameterIdentifier> GetMemoryBlocksContainedInMemoryBank(MemoryIdentifier memoryBank);
    }
}
