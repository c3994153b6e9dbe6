/*
 * Wraps the value of each configured multi-element parameter in a one-element array, provided the
 * context's firmware version meets that parameter's optional version constraint. A
 * name-to-constraint map is built once from the injected configuration and shared by
 * IsApplicableTo and Transform. Transform rebuilds every memory in its original order, leaving
 * other parameters unchanged, and then replaces context.Memories. Partial parameters are not
 * touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;
using ComponentFramework = PRINOZO.Common.ComponentFramework;

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

public class ConvertToSingleElementArrayRule : ILogicalParameterTransformRule
{
    /// <summary>
    /// Guards the one-time build of the constraint map; the lock is taken on every read of
    /// ParameterConstraints.
    /// </summary>
    private readonly Object _lock = new();

    public LogicalTransformationPhase Phase
    {
        get;
    }

    [PRINOZO.Common.ComponentFramework.NeedsDependency]
    private readonly ParameterTransformationEntity _transforms;

    private IDictionary<string, VersionConstraint> _parameterConstraints;

    private IDictionary<string, VersionConstraint> ParameterConstraints
    {
        get
        {
            lock (_lock)
            {
                if(_parameterConstraints is null)
                {
                    // Dictionary.Add throws if a name appears twice in MultiElementParameters.
                    _parameterConstraints = new Dictionary<string, VersionConstraint>(_transforms.MultiElementParameters.Count);
                    foreach (var parameter in _transforms.MultiElementParameters)
                    {
                        if(!String.IsNullOrWhiteSpace(parameter.VersionConstraintIs))
                        {
                            _parameterConstraints.Add(parameter.Name, new VersionConstraint(parameter.VersionConstraintIs));
                        }
                        else
                        {
                            // A null constraint marks the parameter for wrapping at every version.
                            _parameterConstraints.Add(parameter.Name, null);
                        }
                    }                   
                }

                return _parameterConstraints;
            }
        }
    }
            
    public bool IsApplicableTo(ParameterTransformationContext context)
    {
        return context.Memories.SelectMany(m => m.Value)
                               .Any(param => ShouldBeModified(param.Key, context.Version, ParameterConstraints));
    }

    public void Transform(ParameterTransformationContext context)
    {            
        var dictionary = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);
        
        foreach (var memory in context.Memories)
        {
            var list = new List<KeyValuePair<string, object>>();

            foreach (var existingParameterValuePair in memory.Value)
            {
                if(ShouldBeModified(existingParameterValuePair.Key, context.Version, ParameterConstraints))
                {
                    list.Add(new KeyValuePair<string, object>(existingParameterValuePair.Key,
                                                              AsOneElementArray(existingParameterValuePair.Value)));
                }
                else
                {
                    list.Add(existingParameterValuePair);
                }
            }

            dictionary.Add(memory.Key, list);
        }
        
        context.Memories = dictionary;
    }

    /// <summary>
    /// A parameter is wrapped only when it is configured and either has no constraint or the
    /// version satisfies it.
    /// </summary>
    private static bool ShouldBeModified(string parameter, FirmwareConfigurationVersion version, IDictionary<string, VersionConstraint> parameterConstraints)
    {
        return parameterConstraints.ContainsKey(parameter) && (parameterConstraints[parameter] is null || parameterConstraints[parameter].IsWithinConstraint(version));
    }

    private static object AsOneElementArray(object elementValue)
    {
        // The array's element type is the value's runtime type, so a boxed int 5 becomes an int[]
        // holding 5. GetType throws on a null value.
        var array = Array.CreateInstance(elementValue.GetType(), 1);
        
        array.SetValue(elementValue, 0);

        return array;
    }    
}
