/*
 * Removes memory blocks from every memory bank when their names appear in the configured
 * DeletedBlocks list. The set of deleted names is built from the injected physical-definition
 * settings on first use. The rule runs in the Bank phase and reports itself applicable when any
 * block in the context's BlockNameMap has a deleted name.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class DeletedBlocksRule : ITransformRuleSet
    {
        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms;
        
        private HashSet<string> _deletedBlocks;

        private HashSet<string> DeletedBlocks
        {
            get
            {
                // Building the names into a HashSet makes each lookup a constant-time check and
                // merges duplicate names.
                return _deletedBlocks ?? (_deletedBlocks = _configTransforms.DeletedBlocks.ToHashSet(b => b.Name));
            }
        }

        public MetadataTransformationContextPhase Phase
        {
            get { return MetadataTransformationContextPhase.Bank; }
        }

        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            // Checks the blocks listed in BlockNameMap, whereas Transform walks the banks in the
            // metadata.
            return context.BlockNameMap.Values.Any(block => DeletedBlocks.Contains(block.Name));
        }

        public void Transform(MetadataTransformationContext context)
        {
            foreach (var bank in context.Metadata.MemoryBanks)
            {
                // Each bank's block list is replaced by a new filtered list that keeps the
                // original order, rather than being edited in place.
                bank.MemoryBlocks = bank.MemoryBlocks.Where(b => !DeletedBlocks.Contains(b.Name)).ToList();
            }
        }
    }
}
