/*
 * Flattens a dictionary of parameter keys and values into instrument values keyed by simple
 * parameter identifiers. A first pass resolves each key to its simple name and memory index and
 * groups the keys that share one. A second pass adds a group's value directly when the group has a
 * single key outside the name-sharing blocks. Otherwise it hands the group to the conflict
 * resolver, which picks the identifier under which each value is added.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.TeldeLia.Parameters.Conversion
{
    /// <summary>
    /// Represents a set of extension methods for instrument values.
    /// </summary>
    public static class InstrumentValueExtensions
    {
        /// <summary>
        /// Maps the <paramref name="parameterData"/> to the <paramref name="instrumentValues" />.
        /// </summary>
        /// <param name="instrumentValues">The instrument values.</param>
        /// <param name="parameterData">The parameter data.</param>
        /// <param name="nameResolver">The <see cref="IParameterNameResolver" />.</param>
        /// <param name="conflictResolver">The <see cref="IParameterNameConflictResolver" />.</param>
        /// <param name="logger">The logger.</param>
        public static void PopulateFromParameterKeys(
            this InstrumentValues instrumentValues,
            Dictionary<ParameterKey, object> parameterData,
            IParameterNameResolver nameResolver,
            IParameterNameConflictResolver conflictResolver,
            ICategorizedLogger logger)
        {
            // Capacity is the key count, which is the largest possible number of groups because
            // each key joins exactly one group.
            var mirroredParameters = new Dictionary<ParameterIdentifier, List<MirroredParameterPair>>(parameterData.Count);
            foreach (var paramKeyToValue in parameterData)
            {
                var simpleName = nameResolver.SimpleParameterNameAndMemoryIndexForKey(paramKeyToValue.Key);
                // An unresolvable key throws during grouping, so nothing has been added to
                // instrumentValues yet when it does.
                if (!simpleName.HasValue)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Parameter \"{paramKeyToValue.Key}\" could not be resolved."));
                }

                // Keys resolving to the same identifier collect in one list. Each pair is built
                // with false, and its PreferNonVolatile is later used both as the lookup key into
                // parameterData and for its memory block name.
                if (mirroredParameters.ContainsKey(simpleName.Value))
                {
                    mirroredParameters[simpleName.Value].Add(new MirroredParameterPair(paramKeyToValue.Key, false));
                }
                else
                {
                    mirroredParameters.Add(simpleName.Value, [new MirroredParameterPair(paramKeyToValue.Key, false)]);
                }
            }

            foreach (var simpleNameToKeyCollectionPair in mirroredParameters)
            {
                var simpleName = simpleNameToKeyCollectionPair.Key;
                var conflictingKeys = simpleNameToKeyCollectionPair.Value;

                if (conflictingKeys.Count == 1)
                {
                    // A lone key still goes through the conflict resolver when
                    // DoesShareParameterNamesWithOtherBlocks holds for its memory block.
                    if (DoesShareParameterNamesWithOtherBlocks(conflictingKeys[0].PreferNonVolatile.MemoryBlock))
                    {
                        instrumentValues.ResolveCollisions(simpleName, conflictingKeys, parameterData, conflictResolver, logger);
                    }
                    else
                    {
                        instrumentValues.Add(simpleName, parameterData[conflictingKeys[0].PreferNonVolatile]);
                    }
                }
                else
                {
                    // Two or more keys sharing one identifier always go through the resolver.
                    instrumentValues.ResolveCollisions(simpleName, conflictingKeys, parameterData, conflictResolver, logger);
                }
            }
        }

        /// <summary>
        /// Checks fixed character positions after a six-character prefix. For example,
        /// "EEPROM_Indicator_X" (18 characters) has "_Indicator_" at index 6 and returns true,
        /// while "EEPROM_Indicator_UseCasesFlags" is excluded by name. "EEPROM_AT_X" (11
        /// characters) passes the "_AT_" test. The length checks keep Substring from throwing on
        /// short names.
        /// </summary>
        private static bool DoesShareParameterNamesWithOtherBlocks(string memoryBlockName)
        {
            if (memoryBlockName.Length > 17 &&
                memoryBlockName.Substring(6, 11).Equals("_Indicator_", StringComparison.Ordinal) && // The 11 is to avoid prefix-conflict to e.g. "EEPROM_Indicator_Levels" (currently non-existing)
                !memoryBlockName.Equals("EEPROM_Indicator_UseCasesFlags", StringComparison.Ordinal))
            {
                return true;
            }

            if (memoryBlockName.Length > 10 &&
                memoryBlockName.Substring(6, 4).Equals("_AT_", StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        private static void ResolveCollisions(
            this InstrumentValues instrumentValues,
            ParameterIdentifier simpleName,
            List<MirroredParameterPair> conflictingKeys,
            Dictionary<ParameterKey, object> parameterData,
            IParameterNameConflictResolver conflictResolver,
            ICategorizedLogger logger)
        {
            // The resolver returns pairs of an identifier and a chosen key pair, and that pair's
            // PreferNonVolatile key reads the value from parameterData.
            var resolvedKeys = conflictResolver.ResolveCollision(simpleName, conflictingKeys, logger);

            foreach (var resolvedPair in resolvedKeys)
            {
                instrumentValues.Add(resolvedPair.Key, parameterData[resolvedPair.Value.PreferNonVolatile]);
            }
        }
    }
}
