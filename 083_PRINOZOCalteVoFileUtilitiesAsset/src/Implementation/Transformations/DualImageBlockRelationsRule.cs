/*
 * Links pairs of memory blocks as dual-image partners, using pairs read from the injected
 * configuration. The Relations property turns each configured relation into a tuple of first block
 * name, second block name and optional version constraint, once, on first use. IsApplicableTo and
 * Transform run the same test on each tuple: both names are keys of the context's block map, both
 * blocks have the same SizeInWords, and the context version meets the constraint if one is set.
 * Transform records each match on both blocks, and the rule runs in the Block phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class DualImageBlockRelationsRule : ITransformRuleSet
    {
        #region Private Fields

        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms;
        /// <summary>
        /// Built lazily by Relations and kept for the life of the rule, so changes made to the
        /// configuration after the first read are not seen.
        /// </summary>
        private List<Tuple<string, string, VersionConstraint>> _relations;

        #endregion

        #region Private Members

        private List<Tuple<string, string, VersionConstraint>> Relations
        {
            get
            {
                if (_relations == null)
                {
                    _relations = new List<Tuple<string, string, VersionConstraint>>();
                    foreach (PhysicalDefinitionDualImageBlockRelationEntity entity in _configTransforms.DualImageBlockRelations)
                    {
                        // A relation with no VersionConstraintIs gets a null constraint, which
                        // IsApplicableTo and Transform both treat as matching every version.
                        VersionConstraint constr = entity.VersionConstraintIs != null
                            ? new VersionConstraint(entity.VersionConstraintIs)
                            : null;
                        _relations.Add(new Tuple<string, string, VersionConstraint>(entity.FirstImageBlock, entity.SecondImageBlock, constr));
                    }
                }

                return _relations;
            }
        }

        #endregion

        #region ITransformRuleSet Members

        /// <summary>
        /// check to see if we have any matches won't do any work if there aren't any block name/size combinations
        /// </summary>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return Relations.Any(r => context.BlockNameMap.ContainsKey(r.Item1) && context.BlockNameMap.ContainsKey(r.Item2) &&
                context.BlockNameMap[r.Item1].SizeInWords == context.BlockNameMap[r.Item2].SizeInWords &&
                (r.Item3 == null || r.Item3.IsWithinConstraint(context.Version)));
        }

        /// <summary>
        /// perform the rule against the context populating the Name Map where appropriate
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
            foreach (var rel in Relations)
            {
                IDictionary<string, MemoryBlock> blocks = context.BlockNameMap;
                string firstName = rel.Item1;
                string secondName = rel.Item2;
                VersionConstraint constraint = rel.Item3;
                
                //validate
                if (blocks.ContainsKey(firstName) && blocks.ContainsKey(secondName) &&
                    blocks[firstName].SizeInWords == blocks[secondName].SizeInWords)
                {
                    //if constraint specified and within constraint write the relationship
                    if (constraint == null || constraint.IsWithinConstraint(context.Version))
                    {
                        // Each block gets the other's Name, so the link goes both ways: blocks "A"
                        // and "B" of 16 words each end with A.DualImagePartnerBlock = "B" and
                        // B.DualImagePartnerBlock = "A", while a pair of 16 and 32 words is left
                        // alone.
                        blocks[firstName].DualImagePartnerBlock = blocks[secondName].Name;
                        blocks[secondName].DualImagePartnerBlock = blocks[firstName].Name;
                    }
                }
            }
        }

        public MetadataTransformationContextPhase Phase
        {
            get { return MetadataTransformationContextPhase.Block; }
        }
        
        #endregion
    }
}
