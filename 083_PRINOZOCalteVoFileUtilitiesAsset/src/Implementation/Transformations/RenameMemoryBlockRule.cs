/*
 * Renames memory blocks from a configured old-name to new-name map and keeps the context's block
 * map keyed by the new names. IsApplicableTo checks the map's keys, while Transform finds blocks
 * by Name across every bank of the metadata.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class RenameMemoryBlockRule : ITransformRuleSet
    {
        #region Private Fields

        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms;
        private Dictionary<string, string> _blockRenameRules;

        #endregion

        #region Private Members

        private Dictionary<string, string> BlockRenameRules
        {
            get
            {
                // ToDictionary throws ArgumentException if two entries share a WhenValue.
                return _blockRenameRules ?? (_blockRenameRules =
                    _configTransforms.RenameMemoryBlocks.ToDictionary(x => x.WhenValue, y => y.ToValue));
            }
        }

        #endregion

        #region ITransformRuleSet Members

        /// <summary>
        /// this rule is applicable only if the MemoryBlocks exist
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return BlockRenameRules.Any(x => context.BlockNameMap.ContainsKey(x.Key));
        }

        /// <summary>
        /// perform the rule
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
            // Iterating the banks instead of BlockNameMap lets the loop remove and add map entries
            // without disturbing its own enumeration; each block is visited once, so entries A to
            // B and B to C do not turn block A into C.
            foreach (var block in context.Metadata.MemoryBanks.SelectMany(x => x.MemoryBlocks).Where(x => BlockRenameRules.ContainsKey(x.Name)))
            {
                string oldName = block.Name;
                string newName = BlockRenameRules[oldName];
                block.Name = newName;
                context.BlockNameMap.Remove(oldName);
                context.BlockNameMap.Add(newName, block);
            }
        }

        /// <summary>
        /// indicates when the rule will be applied
        /// </summary>
        public MetadataTransformationContextPhase Phase { get; }

        #endregion
    }
}
