/*
 * Renames or removes block parameters according to the Filtering part of the injected parameter
 * transformation configuration. EntityWrapper wraps that configuration once, on first use, and
 * answers two questions about each parameter, keyed by version, parameter name and block name:
 * whether it can be filtered, and what name it should carry. Rather than the context's block map,
 * the rule walks every block of every memory bank in the metadata, and it runs in the Block phase.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    public class ParameterFilterRule : ITransformRuleSet
    {
        #region Private Fields

        [NeedsDependency]
        private readonly ParameterTransformationEntity _transformations;
        private ParameterFilterEntityWrapper _entityWrapper;

        #endregion

        #region Private Members

        private ParameterFilterEntityWrapper EntityWrapper
        {
            get { return _entityWrapper ?? (_entityWrapper = new ParameterFilterEntityWrapper(_transformations.Filtering)); }
        }

        #endregion

        #region ITransformRuleSet Members

        /// <summary>
        /// check to see if we need to filter anything
        /// </summary>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            // True as soon as any single parameter in any block passes CanBeFiltered; projecting
            // back to the block does not change what Any returns.
            return context.Metadata.MemoryBanks.SelectMany(
                bank => bank.MemoryBlocks.Select(block => new { bank, block }))
                .SelectMany(a => a.block.Parameters.Select(parameter => new { a, parameter }))
                .Where(a => EntityWrapper.CanBeFiltered(context.Version, a.parameter.Name, a.a.block.Name)).Select(a => a.a.block).Any();
        }

        /// <summary>
        /// perform the rule against the context populating the Name Map where appropriate
        /// this may mean the nameMap is empty/do nothing
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
           foreach (var bank in context.Metadata.MemoryBanks)
            {
                foreach (var block in bank.MemoryBlocks)
                {
                    HashSet<string> ignore = new HashSet<string>();
                    foreach (var parameter in block.Parameters)
                    {
                        // A non-null result becomes the parameter's new name; null marks the
                        // parameter for removal from this block.
                        string name = EntityWrapper.GetParameterName(context.Version, parameter.Name, block.Name);
                        if (name != null)
                        {
                            parameter.Name = name;
                        }
                        else
                        {
                            ignore.Add(parameter.Name);
                        }
                    }

                    // Removal waits until after the loop because block.Parameters is being
                    // enumerated there; the ignore set holds names as they were before any
                    // renaming.
                    block.Parameters = block.Parameters.Where(p => !ignore.Contains(p.Name)).ToList();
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
