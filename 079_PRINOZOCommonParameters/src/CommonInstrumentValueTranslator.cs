/*
 * Converts instrument value dictionaries between a flat form, where a structure is spread over
 * several piece parameters, and a structured form, where each ParameterRenamingTranslator
 * contributes one composite value. Deserialization assembles the composites from their pieces,
 * drops the pieces, and then runs the per-parameter CustomTranslators. Serialization runs the
 * CustomTranslators first, splits each composite back into pieces using extra parameters taken
 * from the input or a callback, and then drops the composite keys. NormalizeParameters and
 * DenormalizeParameters apply the same renaming to identifier sets, using two lookups built once
 * in the constructor. Both conversions work on a clone of their input.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.Translators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRINOZO.Common.Parameters
{
    public class CommonInstrumentValueTranslator : IInstrumentValueTranslator
    {
        private readonly ICollection<ParameterRenamingTranslator> _structureTranslators;
        /// <summary>
        /// Per-parameter value converters, applied by Apply to any key present in the values.
        /// </summary>
        private readonly Dictionary<ParameterIdentifier, CustomTranslator> _translators;
        /// <summary>
        /// Maps each composite identifier to its translator; it is filled with Add, so two
        /// translators with the same composite identifier make construction throw.
        /// </summary>
        private readonly Dictionary<ParameterIdentifier, ParameterRenamingTranslator> _translatedToTranslatorLookup;
        /// <summary>
        /// Maps each piece identifier to the one translator that owns it; a piece claimed by two
        /// translators makes construction throw InvalidOperationException.
        /// </summary>
        private readonly Dictionary<ParameterIdentifier, ParameterRenamingTranslator> _untranslatedToTranslatorLookup;
        /// <summary>
        /// Every piece identifier of every structure, removed wholesale after deserialization.
        /// </summary>
        private readonly IList<ParameterIdentifier> _allVariableIdentifiers;


        public CommonInstrumentValueTranslator(CustomTranslatorAssociations translators, IEnumerable<ParameterRenamingTranslator> structureTranslators)
        {
            _translators = translators.Associations;
            // The translators are enumerated many times below, so they are held as a collection.
            _structureTranslators = structureTranslators.AsCollection();
            _translatedToTranslatorLookup = CreateTranslatedToTranslatorLookupDictionary(_structureTranslators);
            _untranslatedToTranslatorLookup = CreateUntranslatedToTranslatorLookupDictionary(_structureTranslators);
            _allVariableIdentifiers = ExtendParameterRenamingTranslator.VariableIdentifiers(_structureTranslators).ToList();
        }

        /// <summary>
        /// When parametersToIncludeOverride is null, every additional parameter a built structure
        /// needs stays in the output.
        /// </summary>
        public DigitalInstrumentValues DeserializeCustomParameters(DigitalInstrumentValues input, ISet<ParameterIdentifier> parametersToIncludeOverride = null)
        {
            var output = input.Clone();

            // For each translator of the instrument pieces
            var aggregatedAdditionalParametersToInclude = new HashSet<ParameterIdentifier>();
            foreach (var translator in _structureTranslators)
            {
                // Zero pieces present means the structure is absent and skipped, and all pieces
                // present means it is built. A partial set throws: with pieces A and B but only A
                // in the input, the count is 1 of 2 and the message names B.
                var structurePieceCount = translator.VariableIdentifiers.Count(pi => output.ContainsKey(pi));
                if (structurePieceCount != 0)
                {
                    // We cannot make composite object as structure.
                    if (structurePieceCount != translator.VariableIdentifiers.Count())
                    {
                        var missing = string.Join(" ", translator.VariableIdentifiers.Where(vi => !output.ContainsKey(vi)));
                        throw new InvalidCastException(FormattableString.Invariant($"Unable to create {translator.RenamedToParameterIdentifier}, missing structure pieces {missing}."));
                    }
                    // DynamicDeserialize reads the pieces from output itself, which is why the
                    // pieces are removed only after this loop finishes.
                    output.Add(translator.RenamedToParameterIdentifier, translator.DynamicDeserialize(output));
                    aggregatedAdditionalParametersToInclude.UnionWith(translator.AdditionalParametersNeededForTranslation);
                }
            }

            // Pieces are removed even for structures that were not built, though those are absent
            // anyway.
            foreach (var parameter in _allVariableIdentifiers)
            {
                output.Remove(parameter);
            }

            // If we should override which parameters we include, remove the additional parameters that were not requested.
            if (parametersToIncludeOverride != null)
            {
                // Only additional parameters pulled in by a built structure can be dropped here;
                // unrelated keys stay even if the override does not list them.
                foreach (var p in aggregatedAdditionalParametersToInclude)
                {
                    if (!parametersToIncludeOverride.Contains(p))
                    {
                        output.Remove(p);
                    }
                }
            }

            // This runs after the composites exist, so a custom translator keyed on a composite
            // identifier receives the assembled object.
            Apply(output, (trans, obj) => trans.DynamicDeserialize(obj));

            return output;
        }

        public DigitalInstrumentValues SerializeCustomParameters(DigitalInstrumentValues input, Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> getAdditionalParameters)
        {
            var output = input.Clone();

            // Only structures whose composite value is in the input are expanded.
            var newStyleStructuresAvailable = _structureTranslators.Where(x => output.ContainsKey(x.RenamedToParameterIdentifier)).ToList();
            // Additional parameters are split into those already in the values and those that must
            // be fetched.
            var grouping = newStyleStructuresAvailable.SelectMany(x => x.AdditionalParametersNeededForTranslation)
                .Distinct()
                .ToList()
                .GroupByBool(p => output.ContainsKey(p));
            var present = grouping.TrueItems;
            var missing = grouping.FalseItems;
            IDictionary<ParameterIdentifier, object> lookup = present.ToDictionary(x => x, x => output[x]);
            if (missing.Any())
            {
                // The callback is invoked only when something is missing and receives just the
                // missing identifiers; returning a key already in lookup makes Add throw.
                foreach (var item in getAdditionalParameters(missing))
                {
                    lookup.Add(item);
                }
            }

            // Custom per-value conversions run before structures are expanded, mirroring
            // deserialization: a structure is converted back before it is split, and the pieces it
            // produces are not converted.
            Apply(output, (trans, obj) => trans.DynamicSerialize(obj));

            foreach (var translator in newStyleStructuresAvailable)
            {
                // The composite is read after Apply, so a custom translator on that key has
                // already converted it.
                output.AddRange(translator.DynamicSerialize(output[translator.RenamedToParameterIdentifier], lookup));
            }

            // All composite identifiers are removed, present or not, leaving only pieces and plain
            // values.
            foreach (var p in ExtendParameterRenamingTranslator.RenamedToParameterIdentifiers(_structureTranslators))
            {
                output.Remove(p);
            }

            return output;
        }

        /// <summary>
        /// Replaces each composite identifier with its pieces and additional parameters, while
        /// other identifiers pass through. For example, {S, X}, where S has pieces A and B and
        /// additional parameter P, becomes {X, A, B, P}, and the set collapses duplicates.
        /// </summary>
        public IEnumerable<ParameterIdentifier> NormalizeParameters(IEnumerable<ParameterIdentifier> parameters)
        {
            var parameterArray = parameters.AsArray();
            var list = new HashSet<ParameterIdentifier>(parameterArray);
            foreach (var p in parameterArray)
            {
                if (_translatedToTranslatorLookup.TryGetValue(p, out ParameterRenamingTranslator translator))
                {
                    list.Remove(p);
                    list.UnionWith(translator.VariableIdentifiers);
                    list.UnionWith(translator.AdditionalParametersNeededForTranslation);
                }
            }
            return list;
        }

        /// <summary>
        /// Collapses pieces into their composite only when every piece is present: {A, B, X}
        /// becomes {S, X}, but {A, X} is unchanged. Once the first piece triggers the swap, later
        /// pieces of the same structure fail the All check, so the composite is added once.
        /// Additional parameters are left in, so this does not fully undo NormalizeParameters.
        /// </summary>
        public IEnumerable<ParameterIdentifier> DenormalizeParameters(IEnumerable<ParameterIdentifier> parameters)
        {
            var parameterArray = parameters.AsArray();
            var result = new HashSet<ParameterIdentifier>(parameterArray);
            foreach (var p in parameterArray)
            {
                if (_untranslatedToTranslatorLookup.TryGetValue(p, out ParameterRenamingTranslator translator))
                {
                    if (translator.VariableIdentifiers.All(id => result.Contains(id)))
                    {
                        foreach (var structurePiece in translator.VariableIdentifiers)
                        {
                            result.Remove(structurePiece);
                        }
                        result.Add(translator.RenamedToParameterIdentifier);
                    }
                }
            }
            return result;
        }

        public IEnumerable<ParameterIdentifier> AddedParameters => _translatedToTranslatorLookup.Keys;
        public IEnumerable<ParameterIdentifier> RemovedParameters => _untranslatedToTranslatorLookup.Keys;
        /// <summary>
        /// A custom translator's count takes precedence; otherwise the matching structure
        /// translator's count is used, and null is returned when neither exists.
        /// </summary>
        public int? OverrideElementCount(ParameterIdentifier parameterName) 
        {
            if (_translators.ContainsKey(parameterName))
            {
                return _translators[parameterName].OverrideElementCount;
            }

            return _structureTranslators.FirstOrDefault(st => st.RenamedToParameterIdentifier == parameterName)?.OverrideElementCount;
        }

        #region private methods

        /// <summary>
        /// Mutates input in place, converting only keys that are present.
        /// </summary>
        private void Apply(DigitalInstrumentValues input, Func<CustomTranslator, object, object> action)
        {
            foreach (var kvp in _translators)
            {
                if (input.ContainsKey(kvp.Key))
                {
                    input[kvp.Key] = action(kvp.Value, input[kvp.Key]);
                }
            }
        }

        private static Dictionary<ParameterIdentifier, ParameterRenamingTranslator> CreateTranslatedToTranslatorLookupDictionary(ICollection<ParameterRenamingTranslator> structureTranslators)
        {
            var lookup = new Dictionary<ParameterIdentifier, ParameterRenamingTranslator>(structureTranslators.Count);
            foreach (var structureTranslator in structureTranslators)
            {
                lookup.Add(structureTranslator.RenamedToParameterIdentifier, structureTranslator);
            }

            return lookup;
        }

        private static Dictionary<ParameterIdentifier, ParameterRenamingTranslator> CreateUntranslatedToTranslatorLookupDictionary(ICollection<ParameterRenamingTranslator> structureTranslators)
        {
            // Capacity is the total piece count across all translators.
            var lookup = new Dictionary<ParameterIdentifier, ParameterRenamingTranslator>(structureTranslators.Sum(x => x.VariableIdentifiers.Count()));
            foreach (var structureTranslator in structureTranslators)
            {
                foreach (var structurePiece in structureTranslator.VariableIdentifiers)
                {
                    if (lookup.ContainsKey(structurePiece))
                    {
                        // The error names both structure types that claim the piece.
                        var nl = Environment.NewLine;
                        var translators = lookup[structurePiece].StructureType.FullName + ", " + structureTranslator.StructureType.FullName;
                        throw new InvalidOperationException(
                            FormattableString.Invariant($"Multiple translations of the same parameter are not supported. {nl}Parameter: '{structurePiece}'{nl}Translators: {translators}."));
                    }
                    lookup.Add(structurePiece, structureTranslator);
                }
            }

            return lookup;
        }

        #endregion private methods

    }
}
