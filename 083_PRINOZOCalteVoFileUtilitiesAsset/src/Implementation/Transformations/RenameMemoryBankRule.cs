/*
 * Renames memory banks in the Bank phase using rename entries from the injected configuration,
 * each with a source name (WhenValue), a target name (ToValue) and optional conditions on which
 * other banks exist. IsApplicableTo reports whether any bank's name equals any entry's WhenValue.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class RenameMemoryBankRule : ITransformRuleSet
    {
        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms;
        private List<PhysicalDefinitionRenameMemoryBankEntity> _renameMemoryBanks;

        private List<PhysicalDefinitionRenameMemoryBankEntity> RenameMemoryBanks
        {
            // A missing RenameMemoryBanks list is treated as empty, so the rule then never
            // applies.
            get { return _renameMemoryBanks ?? (_renameMemoryBanks = _configTransforms.RenameMemoryBanks ?? new List<PhysicalDefinitionRenameMemoryBankEntity>()); }
        }

        /// <summary>
        /// indicates whether the rule should be applied to the specified context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return context.Metadata.MemoryBanks.Any(x => RenameMemoryBanks.Any(y => y.WhenValue == x.Name));
        }

        /// <summary>
        /// perform the rule
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
            foreach (var bank in context.Metadata.MemoryBanks)
            {
                // The filter runs lazily against the bank's current name, so renames chain:
                // entries A to B then B to C turn bank A into C, while B to C then A to B leave it
                // as B.
                foreach (var entity in RenameMemoryBanks.Where(x => x.WhenValue == bank.Name))
                {
                    // An entry is skipped when any bank listed in UnlessBanksExists is present, or
                    // when none listed in IfBanksExists is; both checks see names already changed
                    // earlier in this pass.
                    if (entity.UnlessBanksExists != null && context.Metadata.MemoryBanks.Any(x => entity.UnlessBanksExists.Contains(x.Name))) continue;
                    if (entity.IfBanksExists != null && !context.Metadata.MemoryBanks.Any(x => entity.IfBanksExists.Contains(x.Name))) continue;
                    bank.Name = entity.ToValue;
                }
            }
        }

        /// <summary>
        /// indicates when the rule will be applied
        /// </summary>
        public MetadataTransformationContextPhase Phase
        {
            get { return MetadataTransformationContextPhase.Bank; }
        }
    }
}
