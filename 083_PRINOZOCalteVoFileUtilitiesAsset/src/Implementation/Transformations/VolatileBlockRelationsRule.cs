/*
 * Pairs volatile memory blocks with the non-volatile counterparts listed in an injected
 * configuration. A relation is used when both of its blocks exist, they have the same size in
 * words, and its optional version constraint admits the context version. For each such relation,
 * Transform points each block's MirroredBlock at the other's name and empties the volatile block's
 * parameter list. IsApplicableTo checks the same conditions and returns true if any relation meets
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class VolatileBlockRelationsRule : ITransformRuleSet
    {
        [NeedsDependency]
        private readonly PhysicalDefinitionTransformationEntity _configTransforms = null;

        /// <summary>
        /// Each tuple holds the volatile block name, the non-volatile block name, and a version
        /// constraint that is null when the relation sets none. The list is built on the first read
        /// of Relations and reused afterwards.
        /// </summary>
        private List<Tuple<string, string, VersionConstraint>> _relations;

        private List<Tuple<string, string, VersionConstraint>> Relations
        {
            get
            {
                if (_relations == null)
                {
                    _relations = new List<Tuple<string, string, VersionConstraint>>();

                    foreach (var relation in _configTransforms.VolatileBlockRelations)
                    {
                        var constraint = relation.VersionConstraintIs != null
                            ? new VersionConstraint(relation.VersionConstraintIs)
                            : null;

                        _relations.Add(new Tuple<string, string, VersionConstraint>(relation.Volatile, relation.NonVolatile, constraint));
                    }
                }

                return _relations;
            }
        }

        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return Relations.Any(r => context.BlockNameMap.ContainsKey(r.Item1) 
                               && context.BlockNameMap.ContainsKey(r.Item2) 
                               && context.BlockNameMap[r.Item1].SizeInWords == context.BlockNameMap[r.Item2].SizeInWords 
                               && (r.Item3 == null || r.Item3.IsWithinConstraint(context.Version)));
        }

        public void Transform(MetadataTransformationContext context)
        {
            foreach (var relation in Relations)
            {
                var blocks = context.BlockNameMap;
                var volatileBlock = relation.Item1;
                var nonVolatileBlock = relation.Item2;
                var versionConstraint = relation.Item3;

                // A relation that fails a check is skipped on its own, so one mismatched pair does
                // not stop the others; blocks of 64 and 128 words are never linked.
                if (blocks.ContainsKey(volatileBlock) && blocks.ContainsKey(nonVolatileBlock) && (blocks[volatileBlock].SizeInWords == blocks[nonVolatileBlock].SizeInWords))
                {
                    if (versionConstraint == null || versionConstraint.IsWithinConstraint(context.Version))
                    {
                        blocks[volatileBlock].MirroredBlock = blocks[nonVolatileBlock].Name;
                        blocks[nonVolatileBlock].MirroredBlock = blocks[volatileBlock].Name;

                        // The volatile block gets a new empty list rather than a cleared one, so
                        // any other holder of the old list keeps its contents.
                        blocks[volatileBlock].Parameters = new List<Common.Parameters.MemoryModel.Entity.FirmwareParameter>();
                    }
                }
            }
        }

        public MetadataTransformationContextPhase Phase => MetadataTransformationContextPhase.Block;
    }
}
