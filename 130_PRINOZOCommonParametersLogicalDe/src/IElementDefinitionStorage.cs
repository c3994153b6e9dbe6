/*
 * Declares lookup of element definitions by parameter identifier, in plain, typed and Try forms,
 * and maps from element key to definition and to logical parameter. Through the interfaces it
 * extends, it also serves parameter properties, available preset indices and parameter
 * availability.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// The element definitions of a logical parameter interface version, by parameter identifier
    /// and by element key.
    /// </summary>
    public interface IElementDefinitionStorage : IParameterPropertyProvider, IAvailablePresetIndicesProvider, IParameterAvailabilityProvider
    {
        int AvailableParameterCount { get; }

        int AvailableParameterElementCount { get; }

        IEnumerable<IElementDefinition> AvailableParameterDefinitions { get; }

        IReadOnlyDictionary<ElementKey, IElementDefinition> ElementToDefinitionMap { get; }

        IReadOnlyDictionary<ElementKey, ILogicalParameter> ElementToParameterDefinitionMap { get; }

        /// <summary>
        /// The untyped lookup; the generic overload returns the typed definition.
        /// </summary>
        IElementDefinition GetDefinitionFor(ParameterIdentifier parameter);

        ElementDefinition<T> GetDefinitionFor<T>(ParameterIdentifier parameter);

        /// <summary>
        /// The Try forms report absence through their return value.
        /// </summary>
        bool TryGetDefinitionFor(ParameterIdentifier parameter, out IElementDefinition definition);

        bool TryGetDefinitionFor<T>(ParameterIdentifier parameter, out ElementDefinition<T> definition);

        /// <summary>
        /// The reverse lookup, from an element key to its parameter identifier.
        /// </summary>
        bool TryGetParameterIdentifier(ElementKey elementKey, out ParameterIdentifier parameterIdentifier);
    }
}
