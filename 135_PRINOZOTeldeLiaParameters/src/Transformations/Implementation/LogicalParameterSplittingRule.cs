/*
 * Base for rules that split a parameter into indexed parameters; subclasses decide which names
 * qualify and how an indexed name is formed. Transform rebuilds each memory: a qualifying value
 * that is an IEnumerable<double> becomes one entry per element, and any other qualifying value is
 * either re-keyed as index 0 or kept as is. Partial parameters, when present, are split with one
 * entry per index key. Both collections on the context are replaced with the rebuilt ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

public abstract class LogicalParameterSplittingRule : ILogicalParameterTransformRule
{
    /// <summary>
    /// When true, a qualifying parameter whose value is not a double sequence is renamed as index
    /// 0; when false, it is kept unchanged.
    /// </summary>
    private readonly bool _allowMissingIndices;
    public LogicalTransformationPhase Phase { get; } = LogicalTransformationPhase.Parameter;

    protected LogicalParameterSplittingRule(bool allowMissingIndices)
    {
        _allowMissingIndices = allowMissingIndices;
    }

    protected abstract bool RequiresTransformation(string parameter);
    
    public bool IsApplicableTo(ParameterTransformationContext context)
    {
        return context.Memories.Values.SelectMany(list => list).Any(t => RequiresTransformation(t.Key));
    }

    public void Transform(ParameterTransformationContext context)
    {
        var dictionary = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);

        foreach (var memory in context.Memories)
        {
            var list = new List<KeyValuePair<string, object>>();
            // split parameters
            foreach (var keyValuePair in memory.Value)
            {
                var parameterName = keyValuePair.Key;
                if(!RequiresTransformation(parameterName))
                {
                    list.Add(keyValuePair);
                    continue;
                }

                // Only sequences of double are split; any other value, such as a scalar, falls
                // into this branch.
                if(keyValuePair.Value is not IEnumerable<double> parameterValueIndices)
                {
                    if (_allowMissingIndices)
                    {
                        var parameterNameWithIndex = CreateParameterName(0, keyValuePair.Key);
                        list.Add(new KeyValuePair<string, object>(parameterNameWithIndex, keyValuePair.Value));
                    }
                    else
                    {
                        list.Add(keyValuePair);
                    }

                    continue;
                }

                // Example: "Gain" with {1.0, 2.5} gives CreateParameterName(0, "Gain") = 1.0 and
                // CreateParameterName(1, "Gain") = 2.5. An empty sequence adds nothing, so the
                // parameter leaves the memory.
                var parameterValues = parameterValueIndices.ToArray();

                for (var i = 0; i < parameterValues.Length; i++)
                {
                    var newParameterNameWithIndex = CreateParameterName(i, keyValuePair.Key);
                    list.Add(new KeyValuePair<string, object>(newParameterNameWithIndex, parameterValues[i]));
                }
            }

            dictionary.Add(memory.Key, list);
        }

        context.Memories = dictionary;
        
        // Partial parameters already carry index-to-value maps, so the map keys become the
        // indices.
        if (context.PartialParameters is not null)
        {
            var partialDictionary = new Dictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object>>>>(context.PartialParameters.Count);
        
            //split partial parameters
            foreach (var memory in context.PartialParameters)
            {
                var parameterCollection = new List<KeyValuePair<string, IDictionary<int, object>>>(); 
                foreach (var parameter in memory.Value)
                {
                    var parameterName = parameter.Key;
                    if (!RequiresTransformation(parameterName))
                    {
                        parameterCollection.Add(parameter);
                        continue;
                    }

                    // One entry per index key is added, each carrying only that index's value.
                    foreach (var keyValuePair in parameter.Value)
                    {
                        // The index key is used both in the new name and as the only key of its
                        // new map. For example, {3: x} becomes CreateParameterName(3, name) with
                        // {3: x}.
                        var newPartialParameterIndex = CreateParameterName(keyValuePair.Key, parameter.Key);
                        parameterCollection.Add(new KeyValuePair<string, IDictionary<int, object>>(newPartialParameterIndex, new Dictionary<int, object> { { keyValuePair.Key, keyValuePair.Value } }));
                    }
                }

                partialDictionary.Add(memory.Key, parameterCollection);
            }

            context.PartialParameters = partialDictionary;
        }
    }

    /// <summary>
    /// Builds the name of the element at the given index; the index-0 fallback for non-sequence
    /// values uses it as well.
    /// </summary>
    protected abstract string CreateParameterName(int index, string currentName);
}
