/*
 * Packs groups of parameters in each memory into a single integer parameter, as listed in the
 * injected configuration's combine entries. IsApplicableTo reports true once any memory holds
 * every component name of any entry. Transform rebuilds each memory, replacing every fully present
 * component group with its replacement parameter, and then swaps in the new memories. The entry
 * list is read from configuration on first use and kept. Partial parameters are never combined: if
 * a partial memory holds a full component group, Transform throws, after context.Memories has
 * already been replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

// ReSharper disable ExceptionNotDocumentedOptional
namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

public class CombineParametersRule : ILogicalParameterTransformRule
{
    [NeedsDependency]
    private readonly ParameterTransformationEntity _configTransforms;

    public LogicalTransformationPhase Phase
    {
        get;
    }

    private List<ParameterTransformationCombineParametersEntity> _parametersToCombine;

    /// <summary>
    /// Reads the configured entries on first access and reuses that list afterwards.
    /// </summary>
    private List<ParameterTransformationCombineParametersEntity> ParametersToCombine
        => _parametersToCombine ?? (_parametersToCombine = _configTransforms.CombineParameters);

    public bool IsApplicableTo(ParameterTransformationContext context)
    {
        foreach(var memory in context.Memories)
        {
            // Only the parameter names matter here, because an entry applies when all of its
            // component names are present.
            var memoryParameters = memory.Value.Select(x => x.Key).ToList();
            foreach (var splitParameter in ParametersToCombine)
            {
                if(splitParameter.ParameterComponents.Select(x => x.Name).IsSubsetOf(memoryParameters))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void Transform(ParameterTransformationContext context)
    {
        // Results go into a fresh dictionary that replaces context.Memories once every memory has
        // been processed.
        var transformedMemories = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);

        foreach (var memory in context.Memories)
        {
            // CombineParameters removes and appends entries in this list, and the list becomes the
            // memory's new value.
            var parameterValues = memory.Value.AsList();
            var memoryParameters = parameterValues.SelectToList(x => x.Key);
            // memoryParameters is captured once before this loop, so every entry is checked
            // against the names present before any combining in this memory.
            foreach (var rename in ParametersToCombine)
            {
                if(rename.ParameterComponents.Select(x => x.Name).IsSubsetOf(memoryParameters))
                {
                    CombineParameters(parameterValues, rename);
                }
            }
            transformedMemories.Add(memory.Key, parameterValues);
        }
        
        context.Memories = transformedMemories;
                
        // Partial parameters are only checked here and left unchanged; a full component group
        // among them ends the transform with an exception.
        if(context.PartialParameters is not null)
        {
            foreach (var memory in context.PartialParameters)
            {
                var memoryParameters = memory.Value.AsList().SelectToList(x => x.Key);
                foreach (var rename in ParametersToCombine)
                {
                    if (rename.ParameterComponents.Select(x => x.Name).IsSubsetOf(memoryParameters))
                    {
                        throw new InvalidOperationException("No support for partial parameters");
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Builds the combined value by shifting each component left by the total SizeInBits of all
    /// components with a higher Index and OR-ing it into an int. For example, A (index 0, value 1)
    /// and B (index 1, value 2), each 4 bits: A shifts by 4 to give 0x10, B shifts by 0 to give
    /// 0x02, and the result is 0x12 (18).
    /// </summary>
    private static void CombineParameters(List<KeyValuePair<string, object>> parameters,
                                          ParameterTransformationCombineParametersEntity rename)
    {
        var result = 0;
        var targetParameter = rename.ReplacementParameter;

        foreach (var component in rename.SortedParameterComponents)
        {
            // Component with index 0 goes in the highest bits. Example: three 4-bit components,
            // index 0 shifts by 4+4=8 (sizes of components with a higher index), index 2 by 0.
            var offsetValue = rename.ParameterComponents.Where(x => x.Index > component.Index).Sum(x => x.SizeInBits);

            // First throws if the name is missing; the caller's subset check ensures it is
            // present.
            var actualParameter = parameters.First(x => x.Key == component.Name);

            result |= actualParameter.Value.ConvertTo<int>() << offsetValue;
            parameters.Remove(actualParameter);
        }

        // The replacement is appended, so it follows any parameters that remain in the memory.
        parameters.Add(new KeyValuePair<string, object>(targetParameter, result));
    }

}
