/*
 * Appends a position map's parameter identifiers to a list in map order. A null map, or a null
 * identifier set, adds nothing. It skips any identifier whose context appears in contextsToRemove
 * and any whose name starts with '#' (ordinal comparison). It does not check for duplicates
 * already in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    public static class ParameterIdentifierIListExtensions
    {
        public static void AddIfSupported<T>(this IList<ParameterIdentifier> parameterIdentifiers, IPositionMap<T> positionMap, IList<string> contextsToRemove)
        {
            if (positionMap == null) return;

            if (positionMap.ParameterIdentifiers != null)
            {
                foreach (var parameterIdentifier in positionMap.ParameterIdentifiers)
                {
                    if (!contextsToRemove.Contains(parameterIdentifier.Context) && !parameterIdentifier.Name.StartsWith("#", StringComparison.Ordinal))
                    {
                        parameterIdentifiers.Add(parameterIdentifier);
                    }
                }
            }
        }

    }
}
