using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations
{
    /// <summary>
    /// Replaces each selected parameter with one copy per element, each copy holding a single
    /// element at offset 0.
    /// </summary>
    public abstract class ParameterSplittingRule : ITransformRuleSet
    {
        private readonly bool _allowMissingIndices;

        protected ParameterSplittingRule(bool allowMissingIndices)
        {
            _allowMissingIndices = allowMissingIndices;
        }
        
        #region ITransformRuleSet Members

        /// <summary>
        /// indicates if there is some transformation that would need to take place
        /// </summary>
        /// <returns></returns>
        public bool IsApplicableTo(MetadataTransformationContext context)
        {
            return context.BlockNameMap.Values.SelectMany(b => b.Parameters).Any(RequiresTransformation);
        }

        /// <summary>
        /// perform the rule against the context, we basically have to split up the parameters
        /// </summary>
        /// <param name="context"></param>
        public void Transform(MetadataTransformationContext context)
        {
            foreach (MemoryBlock block in context.BlockNameMap.Values)
            {
                List<FirmwareParameter> newParams = new List<FirmwareParameter>();

                foreach (FirmwareParameter parameter in block.Parameters)
                {
                    if (!RequiresTransformation(parameter))
                    {
                        newParams.Add(parameter);
                        continue;
                    }

                    // A selected parameter with no elements cannot be split and stops the whole
                    // transform.
                    if (parameter.Elements.Count == 0)
                    {
                        throw new InvalidOperationException(string.Format(
                            "FirmwareParameter {0}:{1} does not have any Elements to perform transform. This might be a deserialization error.",
                            block.Name, parameter.Name));
                    }

                    // With missing indices disallowed, a single-element parameter keeps its
                    // original name instead of becoming slot 0.
                    if (parameter.Elements.Count == 1 && !_allowMissingIndices)
                    {
                        newParams.Add(parameter);
                        continue;
                    }

                    for (int idx = 0; idx < parameter.Elements.Count; idx++)
                    {
                        // Each copy is cloned from the original, so index idx still refers to the
                        // original element order.
                        FirmwareParameter p = parameter.DeepClone();
                        p.Name = CreateParameterName(idx, parameter.Name);

                        // move the element(s) which are relevant to the name index to index 0
                        ParameterElement element = p.Elements[idx];
                        p.Elements.Clear();
                        // The element's offset moves into the parameter's word offset; for example
                        // WordOffset 10 with element offset 4 gives WordOffset 14 and element
                        // offset 0.
                        p.WordOffset += element.Offset;
				        element.Offset = 0;
                        p.Elements.Add(element);

                        newParams.Add(p);
                    }
                }

                // The order is kept: split copies replace the original in place, in index order.
                block.Parameters = newParams;
            }
        }
        
        /// <summary>
        /// indicates the phase depending upon when modifications will make sense (and before blocks are examined)
        /// </summary>
        public MetadataTransformationContextPhase Phase
        {
            get { return MetadataTransformationContextPhase.Block; }
        }

        #endregion

        #region Abstract

        /// <summary>
        /// indicates if the given parameter will be split and updated
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        protected abstract bool RequiresTransformation(FirmwareParameter parameter);
        protected abstract string CreateParameterName(int index, string currentName);
        
        #endregion
    }
}
