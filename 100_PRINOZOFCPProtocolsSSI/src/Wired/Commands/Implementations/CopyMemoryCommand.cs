/*
 * Copies memory on the device in two steps. A formatting strategy builds a copy structure from the
 * source and target banks, word addresses and byte length. An execution strategy then carries that
 * structure out. Both strategies are required at construction, and their own members are wired by
 * dependency injection. Whether a bank pair can be copied is left entirely to the formatting
 * strategy; availability depends on the CopyMemory capability.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CopyMemoryCommand : ICopyMemoryCommand, ICapabilityDependentCommand
    {
        [SubMembersNeedDependencies]
        private readonly ICopyMemoryStructureFormattingStrategy _formattingStrategy;
        [SubMembersNeedDependencies]
        private readonly ICopyMemoryExecutionStrategy _executionStrategy;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Rejects a null strategy of either kind, so later calls use both fields without checks.
        /// </summary>
        public CopyMemoryCommand(ICopyMemoryStructureFormattingStrategy formattingStrategy, ICopyMemoryExecutionStrategy executionStrategy)
        {
            if (formattingStrategy == null)
            {
                throw new ArgumentNullException("formattingStrategy", "value cannot be null");
            }
            if (executionStrategy == null)
            {
                throw new ArgumentNullException("executionStrategy", "value cannot be null");
            }

            _formattingStrategy = formattingStrategy;
            _executionStrategy = executionStrategy;
        }

        /// <summary>
        /// Only null banks are rejected here; addresses and length go unchanged to the formatting
        /// strategy.
        /// </summary>
        public void CopyMemory(MemoryIdentifier sourceMemory, int sourceWordAddress, MemoryIdentifier targetMemory, int targetWordAddress, int lengthInBytes)
        {
            if (sourceMemory == null)
            {
                throw new ArgumentNullException("sourceMemory");
            }
            if (targetMemory == null)
            {
                throw new ArgumentNullException("targetMemory");
            }

            var copyMemoryStructure = _formattingStrategy.CreateCopyMemoryStructure(sourceMemory, sourceWordAddress, targetMemory, targetWordAddress, lengthInBytes);

            _executionStrategy.ExecuteMemoryCopy(copyMemoryStructure);
            // The debug entry is written only after ExecuteMemoryCopy returns, so a copy that
            // throws leaves no log line.
            _logger.Debug(() =>
                System.String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                     "Copy Memory: source={0}:{1}, target={2}:{3}, length={4}",
                                     sourceMemory.Name, sourceWordAddress, targetMemory.Name, targetWordAddress, lengthInBytes));
        }


        public bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
        {
            return _formattingStrategy.IsCopySupported(sourceMemoryBank, targetMemoryBank);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.CopyMemory);
        }
    }
}
