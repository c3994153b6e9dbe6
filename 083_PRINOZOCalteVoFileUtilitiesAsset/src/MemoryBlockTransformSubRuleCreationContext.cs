/*
 * Carries memory block alteration entries to memory block sub-rule creation; the constructor
 * stores the sequence as given, without copying or checking it.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public class MemoryBlockTransformSubRuleCreationContext
    {
        public IEnumerable<PhysicalDefinitionMemoryBlockAlterationEntity> MemoryBlockAlterations { get; private set; }

        public MemoryBlockTransformSubRuleCreationContext(IEnumerable<PhysicalDefinitionMemoryBlockAlterationEntity> memoryBlockAlterations)
        {
            MemoryBlockAlterations = memoryBlockAlterations;
        }
    }
}
