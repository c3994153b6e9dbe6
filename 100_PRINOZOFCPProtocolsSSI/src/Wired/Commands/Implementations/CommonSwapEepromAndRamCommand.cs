/*
 * Copies predefined memory blocks between EEPROM and RAM on the device using the two-byte command
 * 0x0E and a block byte whose top bit selects the direction. The allowed blocks come from the
 * RwBlock to RwBlock4 capabilities, which are fetched from the device once on first use and cached
 * along with the block list. Both copy methods reject identifiers above 127 and blocks outside
 * that list before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonSwapEepromAndRamCommand : ISwapEepromAndRamCommand, ICapabilityDependentCommand
    {
        public static readonly byte ExecRwBlockCommandCode = 0x0E;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [NeedsDependency]
        private readonly IGetCapabilitiesCommand _capabilitiesCommand;

        private HashSet<Capability> _supportedCapabilities;
        private List<PredefinedSwappableMemoryBlock> _blocks;

        /// <summary>
        /// GetCapabilities is called on first access only, and its result is kept for the object's
        /// lifetime.
        /// </summary>
        private HashSet<Capability> SupportedCapabilities => _supportedCapabilities ?? (_supportedCapabilities = _capabilitiesCommand.GetCapabilities());

        public IEnumerable<PredefinedSwappableMemoryBlock> AvailableBlocks
        {
            // Cached on first read, so capability changes after that point do not change the list.
            get { return _blocks ?? (_blocks = PredefinedSwappableBlocksFromCapabilities(SupportedCapabilities)); }
        }

        public void CopyEepromToRam(PredefinedSwappableMemoryBlock blockIdentifier)
        {
            // 127 is the largest identifier that leaves the top bit free for the RAM-to-EEPROM
            // direction.
            if (blockIdentifier.Identifier > 0x7F)
            {
                throw new ArgumentOutOfRangeException(nameof(blockIdentifier), "cannot be greater than 127");
            }

            if (!AvailableBlocks.Contains(blockIdentifier))
            {
                throw new ArgumentOutOfRangeException(nameof(blockIdentifier), "must be one of the available blocks");
            }

            // A clear top bit selects EEPROM to RAM, so the identifier is sent unchanged.
            var blockId = (byte)blockIdentifier.Identifier;
            _connection.ExecuteSlaveCommand(new[] { ExecRwBlockCommandCode, blockId }, true);
            _logger.Debug("Copying EEPROM to RAM -> {0}", blockIdentifier.Name);
        }

        public void CopyRamToEeprom(PredefinedSwappableMemoryBlock blockIdentifier)
        {
            if (blockIdentifier.Identifier > 0x7F)
            {
                throw new ArgumentOutOfRangeException(nameof(blockIdentifier), "cannot be greater than 127");
            }

            if (!AvailableBlocks.Contains(blockIdentifier))
            {
                throw new ArgumentOutOfRangeException(nameof(blockIdentifier), "must be one of the available blocks");
            }

            // Adding 128 sets the top bit; for example, identifier 5 becomes 133 (0x85).
            var blockId = blockIdentifier.Identifier + 128;
            _connection.ExecuteSlaveCommand(new[] { ExecRwBlockCommandCode, (byte)blockId }, true);
            _logger.Debug("Copying RAM to EEPROM -> {0}", blockIdentifier.Name);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // True only when the given capabilities yield exactly the same blocks as the device's
            // own; the first call triggers the read of the device capabilities.
            var blocks = PredefinedSwappableBlocksFromCapabilities(capabilities);
            return blocks.SequenceEqual(AvailableBlocks);
        }

        private static List<PredefinedSwappableMemoryBlock> PredefinedSwappableBlocksFromCapabilities(HashSet<Capability> capabilities)
        {
            var availableBlocks = new List<PredefinedSwappableMemoryBlock>();
            // Each capability adds a fixed group of blocks, and a set without any RwBlock
            // capability gives an empty list.
            if (capabilities.Contains(Capability.RwBlock))
            {
                availableBlocks.Add(PredefinedSwappableMemoryBlock.SystemPublic);
                availableBlocks.Add(PredefinedSwappableMemoryBlock.Calibration);
            }

            if (capabilities.Contains(Capability.RwBlock2))
            {
                availableBlocks.Add(PredefinedSwappableMemoryBlock.SelfCheck);
                availableBlocks.Add(PredefinedSwappableMemoryBlock.DataLogHistogram);
                availableBlocks.Add(PredefinedSwappableMemoryBlock.ManufacturingDataArea);
            }

            if (capabilities.Contains(Capability.RwBlock3))
            {
                availableBlocks.Add(PredefinedSwappableMemoryBlock.FeedbackCancellationStaticFilters);
                availableBlocks.Add(PredefinedSwappableMemoryBlock.FeedbackCancellationMsgData);
            }

            if (capabilities.Contains(Capability.RwBlock4))
            {
                availableBlocks.Add(PredefinedSwappableMemoryBlock.FeedbackCancellationDataBundle);
            }

            // Sorting by identifier lets SequenceEqual compare the lists regardless of which
            // capability groups added the blocks.
            return availableBlocks.OrderBy(b => b.Identifier).ToList();
        }
    }
}
