/*
 * Settles a name collision between two mirrored parameter pairs stored in two numbered memory
 * blocks. Both blocks must share one of the recognised prefixes, and one block must end in 1 and
 * the other in 2. When that holds, the parameter from the block ending in 2 gets an Inactive
 * prefix on its name, and its preset is kept. Both pairs are then returned under their resulting
 * names. Any other collision gives an empty sequence and is left unresolved here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;

namespace PRINOZO.TeldeLia.Parameters.Conversion.NameResolvers
{
    public class DualImageParameterNameConflictResolver : IParameterNameConflictResolver
    {
        private readonly IParameterNameResolver _nameResolver;

        public DualImageParameterNameConflictResolver(IParameterNameResolver nameResolver = null)
        {
            _nameResolver = nameResolver ?? DefaultParameterNameResolver.Common;
        }

        public IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision(
            ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger)
        {
            // Only a collision of exactly two pairs is handled, and an empty result signals that
            // this resolver does not apply.
            if (conflictingParameters.Count != 2)
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            var firstParameter = conflictingParameters[0].PreferNonVolatile;
            var secondParameter = conflictingParameters[1].PreferNonVolatile;

            // Both blocks must carry the same prefix, one of CM3_, BCM_ or BLE_NVM_. Mixed
            // prefixes, such as CM3_ with BCM_, fall through to the empty result.
            if ((!firstParameter.MemoryBlock.StartsWith("CM3_", StringComparison.Ordinal) || !secondParameter.MemoryBlock.StartsWith("CM3_", StringComparison.Ordinal)) &&
                (!firstParameter.MemoryBlock.StartsWith("BCM_", StringComparison.Ordinal) || !secondParameter.MemoryBlock.StartsWith("BCM_", StringComparison.Ordinal)) &&
                (!firstParameter.MemoryBlock.StartsWith("BLE_NVM_", StringComparison.Ordinal) || !secondParameter.MemoryBlock.StartsWith("BLE_NVM_", StringComparison.Ordinal)))
            {
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }

            logger.Info(FormattableString.Invariant($"Resolving conflict between {firstParameter} and {secondParameter}."));

            // Each name is resolved from the pair's PreferNonVolatile parameter, so both start
            // from their simple names and memory indices.
            var firstName = _nameResolver.SimpleParameterNameAndMemoryIndexForKey(firstParameter);

            var secondName = _nameResolver.SimpleParameterNameAndMemoryIndexForKey(secondParameter);

            // Example: blocks CM3_X2 and CM3_X1 holding a parameter named Gain turn the first name
            // into InactiveGain, while the second stays Gain. Blocks that both end in 1, or that
            // end in neither digit, reach the throw.
            if (firstParameter.MemoryBlock.EndsWith("2", StringComparison.Ordinal) && secondParameter.MemoryBlock.EndsWith("1", StringComparison.Ordinal))
            {
                firstName = ParameterIdentifier.Create(FormattableString.Invariant($"Inactive{firstName?.Name}"), firstName?.Preset);
            }
            else if (secondParameter.MemoryBlock.EndsWith("2", StringComparison.Ordinal) && firstParameter.MemoryBlock.EndsWith("1", StringComparison.Ordinal))
            {
                secondName = ParameterIdentifier.Create(FormattableString.Invariant($"Inactive{secondName?.Name}"), secondName?.Preset);
            }
            else
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Unexpected block names for CM3 active block name resolution for parameters {firstParameter} and {secondParameter}"));
            }

            // The pairs keep their input order, and each is keyed by its possibly renamed
            // identifier.
            return new[]
                       {
                           new KeyValuePair<ParameterIdentifier, MirroredParameterPair>(firstName.Value, conflictingParameters[0]),
                           new KeyValuePair<ParameterIdentifier, MirroredParameterPair>(secondName.Value, conflictingParameters[1])
                       };
        }
    }
}
