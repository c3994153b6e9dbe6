/*
 * Builds an IParameterMap from a creation context in two passes. First, every mirrored pair in the
 * definitions is grouped under the simple name the resolver returns for its PreferNonVolatile key.
 * Then each name with a single pair is mapped directly. Each name shared by several pairs is
 * handed to the conflict resolver, and every identifier and pair it returns is added. The factory
 * declares itself supported only when the definitions report at least one available parameter.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public class ParameterMapFactory : ComponentFactory<ParameterMapCreationContext>
    {
        public override Type ComponentType { get; } = typeof(IParameterMap);

        public override bool IsComponentSupportedFor(ParameterMapCreationContext context)
        {
            var definitions = context.Definitions;

            return definitions.AvailableParameterCount > 0;
        }

        public override object CreateComponent(ParameterMapCreationContext context)
        {
            var identifiers = CreateParameterIdentifiers(context.NameResolver, context.Definitions);

            return ResolveConflictingParameterIdentifiers(identifiers, context.Definitions, context.CategorizedLogger, context.ConflictResolver);
        }

        private static Dictionary<ParameterIdentifier, List<MirroredParameterPair>> CreateParameterIdentifiers(IParameterNameResolver resolver, IParameterDefinitionStorage definitions)
        {
            // Capacity assumes the common case of one name per available parameter.
            var conflicts = new Dictionary<ParameterIdentifier, List<MirroredParameterPair>>(definitions.AvailableParameterCount);

            foreach(var mirror in definitions.MirroredParameterPairs)
            {
                var name = resolver.SimpleParameterNameAndMemoryIndexForKey(mirror.PreferNonVolatile);
                // A pair the resolver cannot name aborts the whole build with
                // UnresolvedParameterException.
                if(name == null) throw new UnresolvedParameterException(mirror);

                // For example, two pairs resolving to the same name end up in one list of two,
                // which sends that name to the conflict resolver.
                if(conflicts.ContainsKey(name.Value)) conflicts[name.Value].Add(mirror);
                else conflicts.Add(name.Value, new List<MirroredParameterPair> { mirror });
            }

            return conflicts;
        }

        private static IParameterMap ResolveConflictingParameterIdentifiers(Dictionary<ParameterIdentifier, List<MirroredParameterPair>> potentialConflicts,
                                                                            IParameterDefinitionStorage definitions, ICategorizedLogger logger, IParameterNameConflictResolver onConflict)
        {
            // The map is presized with the parameter count, not the number of distinct names.
            var map = new ParameterMap(definitions.AvailableParameterCount);

            foreach(var pair in potentialConflicts)
            {
                var id = pair.Key;
                var keys = pair.Value;

                if(keys.Count == 1) map.AddMapping(pair.Key, keys[0]);
                else
                {
                    // The resolver's result keys are used as given, so the added identifiers may
                    // differ from the colliding one. A repeated identifier overwrites the earlier
                    // mapping through AddMapping.
                    var resolved = onConflict.ResolveCollision(id, keys, logger);

                    foreach(var result in resolved) map.AddMapping(result.Key, result.Value);
                }
            }

            return map;
        }
    }
}
