/*
 * Applies configured property changes to memory blocks during the Block phase. SubRules builds, on
 * first use, a list of sub-rules from the configuration's MemoryBlockAlterations through
 * MemoryBlockTransformSubRuleFactory; each sub-rule has a target block name, an optional version
 * constraint and an Alter action. IsApplicableTo and Transform use the same match: the constraint
 * is absent or met by the context version, and a block in the context's block map has a Name equal
 * to the sub-rule's Block.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class MemoryBlockPropertyAlterationRule : ITransformRuleSet
    {
        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms;
        private IList<IMemoryBlockTransformSubRule> _subRules;
        
        private IList<IMemoryBlockTransformSubRule> SubRules
        {
            get
            {
                if (_subRules == null)
                {
                    MemoryBlockTransformSubRuleCreationContext input = new MemoryBlockTransformSubRuleCreationContext(_configTransforms.MemoryBlockAlterations);
                    // The factory result is cast to List, so the factory must return a List of
                    // sub-rules or this line throws InvalidCastException.
                    _subRules = (List<IMemoryBlockTransformSubRule>)new MemoryBlockTransformSubRuleFactory(null).CreateComponent(input);
                }

                return _subRules;
            }
        }

        /// <summary>
        /// Apply the rule to the given context
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
            // Sub-rules run in list order, so when two target the same block the later one's
            // changes are applied last.
            foreach (IMemoryBlockTransformSubRule alteration in SubRules)
            {
                foreach (var blockPair in context.BlockNameMap)
                {
                    if (alteration.Constraint == null || alteration.Constraint.IsWithinConstraint(context.Version))
                    {
                        if (blockPair.Value.Name == alteration.Block)
                        {
                            alteration.Alter(blockPair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the rule should be applied to the given context
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return SubRules.Any((r) => (r.Constraint == null || r.Constraint.IsWithinConstraint(context.Version)) &&
                    context.BlockNameMap.Values.Any((block) => block.Name == r.Block));
        }

        /// <seealso cref="ITransformRuleSet.Phase"/>
        public MetadataTransformationContextPhase Phase
        {
            get { return MetadataTransformationContextPhase.Block; }
        }

    }
}
