/*
 * Answers lookups of element definitions by parameter identifier or element key, all served from
 * one FirmwareDefinitionState that is fetched from the provider lazily, on the first use of any
 * member. Every property and method reads that same cached state, so the provider call and its
 * cost happen on first access rather than in the constructor. Lookup by identifier falls back from
 * an element-qualified identifier to its multi-element parent definition. The typed helpers add
 * casting and min/max retrieval on top of that single lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    public class ElementDefinitionStorage : IElementDefinitionStorage
    {
        #region Fields

        /// <summary>
        /// Shared by all members; Lazy&lt;T&gt; built from a delegate defaults to thread-safe
        /// execution, so the provider is asked for the state at most once.
        /// </summary>
        private readonly Lazy<FirmwareDefinitionState> _definitionState;

        #endregion

        #region Constructor

        public ElementDefinitionStorage(
            IFirmwareDefinitionStateProvider definitionStateProvider,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            string useCaseName = null)
        {
            logicalParameterInterfaceVersion.ThrowIfNull(nameof(logicalParameterInterfaceVersion));
            definitionStateProvider.ThrowIfNull(nameof(definitionStateProvider));

            // Example: "Foo" becomes "ElementDefinitionStorage-Foo"; null stays null and is passed
            // to the provider unchanged.
            if (useCaseName != null)
            {
                useCaseName = $"{nameof(ElementDefinitionStorage)}-{useCaseName}";
            }

            // Only captures the arguments; nothing is fetched until Value is first read.
            _definitionState = new Lazy<FirmwareDefinitionState>(() => definitionStateProvider.GetFirmwareDefinitionState(logicalParameterInterfaceVersion, useCaseName));
        }

        #endregion

        #region Properties
        public IReadOnlyList<int> AvailablePresetIndices => _definitionState.Value.PresetIndices;
        public int AvailableParameterCount => _definitionState.Value.ParameterToDefinitionMap.Count;
        public int AvailableParameterElementCount => _definitionState.Value.ElementCount;

        /// <summary>
        /// Lists the parameter map's keys only; element-qualified identifiers that are reachable
        /// only through the fallback in TryGetDefinitionFor do not appear here.
        /// </summary>
        public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames
        {
            get
            {
                return _definitionState.Value.ParameterToDefinitionMap.Keys;
            }
        }

        public IEnumerable<IElementDefinition> AvailableParameterDefinitions
        {
            get
            {
                return _definitionState.Value.ParameterToDefinitionMap.Values;
            }
        }
        public IReadOnlyDictionary<ElementKey, IElementDefinition> ElementToDefinitionMap => _definitionState.Value.ElementToDefinitionMap;
        public IReadOnlyDictionary<ElementKey, ILogicalParameter> ElementToParameterDefinitionMap => _definitionState.Value.ElementToParameterDefinitionMap;

        #endregion


        #region Methods

        public bool Contains(ParameterIdentifier parameterId) => _definitionState.Value.ParameterToDefinitionMap.ContainsKey(parameterId);

        public IElementDefinition GetDefinitionFor(ParameterIdentifier parameter)
        {
            if (TryGetDefinitionFor(parameter, out var definition))
            {
                return definition;
            }

            throw new ArgumentOutOfRangeException(
                nameof(parameter),
                FormattableString.Invariant($"Element definition not found for parameter: {parameter}."));
        }

        public ElementDefinition<T> GetDefinitionFor<T>(ParameterIdentifier parameter)
        {
            var definition = GetDefinitionFor(parameter);

            // Example: a parameter built as a DoubleElementDefinition and requested with T = int
            // fails this test and throws InvalidOperationException naming both types.
            if (!(definition is ElementDefinition<T> typedDefinition))
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant(
                        $"The parameter {parameter} is of type {definition.GetType().Name}, not {typeof(ElementDefinition<T>).Name}."));
            }

            return typedDefinition;
        }

        public bool TryGetDefinitionFor(ParameterIdentifier parameter, out IElementDefinition definition)
        {
            // Exact match first, including any element index the identifier carries.
            if (_definitionState.Value.ParameterToDefinitionMap.TryGetValue(parameter, out definition))
            {
                return true;
            }

            // Look for the referemce element if its not found for the passed in parameter with index,
            // To see only for reference element remove the index associated with it while searching.
            if (parameter.Element != null)
            {
                // Drops the element part so the lookup reaches the parameter's own definition.
                var referenceParameterId = new ParameterIdentifier(parameter.Context, parameter.Name);
                if (_definitionState.Value.ParameterToDefinitionMap.TryGetValue(referenceParameterId, out var referenceDefinition))
                {
                    // Case when index is not zero and parameter is a Multi Element Definitions.
                    if (referenceDefinition is IMultiElementDefinition multiElement)
                    {
                        // Example: Element 2 on a multi-element definition holding 3 definitions
                        // returns Definitions[2]; Element 3 returns false.
                        var elementIndex = (int)parameter.Element;
                        var defnitionCount = multiElement.Definitions.Count();
                        if (elementIndex >= defnitionCount)
                        {
                            return false;
                        }
                        else
                        {
                            definition = multiElement.Definitions[(int)parameter.Element];
                            return true;
                        }
                    }

                    // Case when index passed is not zero but the parameter is a Simple Element Definition.
                    return false;
                }
            }

            // Reached when the identifier has no element part or its parent identifier is not in
            // the map either.
            return false;
        }

        public bool TryGetDefinitionFor<T>(ParameterIdentifier parameter, out ElementDefinition<T> definition)
        {
            definition = null;

            var temp = TryGetDefinitionFor(parameter, out var possibleDefinition);

            if (temp)
            {
                // The as-cast yields null for a definition of another element type, so a
                // definition that is found but has the wrong type becomes false instead of an
                // exception.
                definition = possibleDefinition as ElementDefinition<T>;

                if (definition == null)
                {
                    temp = false;
                }
            }

            return temp;
        }
        public bool TryGetParameterIdentifier(ElementKey elementKey, out ParameterIdentifier parameterIdentifier)
        {
            // Reads ElementToParameterMap, the reverse map from element key to parameter
            // identifier.
            return _definitionState.Value.ElementToParameterMap.TryGetValue(elementKey, out parameterIdentifier);
        }

        public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
        {
            // Throws for every parameter; no default value is ever read.
            throw new NotSupportedException("Reading of default values is not supported in Piccolo devices.");
        }

        public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value) => TryGetMemberValue(parameterName, definition => definition.MinValue, out value);

        public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value) => TryGetMemberValue(parameterName, definition => definition.MaxValue, out value);

        /// <summary>
        /// Returns the item count when RawMaxValue is an IList, otherwise 1; an unknown parameter
        /// throws through GetDefinitionFor.
        /// </summary>
        public int ElementCount(ParameterIdentifier parameterName) => GetDefinitionFor(parameterName).RawMaxValue is IList list ? list.Count : 1;

        private bool TryGetMemberValue<T>(ParameterIdentifier parameter, Func<ElementDefinition<T>, T> valueRetriever, out T value)
        {
            value = default;
            var isDataFound = TryGetDefinitionFor(parameter, out ElementDefinition<T> definition);
            if (isDataFound)
            {
                value = valueRetriever(definition);
            }

            // The null check matters for reference types: EnumElementDefinition returns null for
            // MinValue and MaxValue, so TryGetMinValue<string> on an enum parameter returns false
            // even though the definition was found; for value types the result follows
            // isDataFound.
            return value != null && isDataFound;
        }

        #endregion
    }
}
