/*
 * Turns an integer catalog id into a Catalog value by parsing its invariant-culture string with
 * Enum.TryParse. It throws InvalidOperationException when that parse fails.
 */
using System;
using System.Globalization;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public sealed class CatalogHelper
    {
        public static Catalog ToCatalog(int catalogId)
        {
            if (!Enum.TryParse<Catalog>(catalogId.ToString(CultureInfo.InvariantCulture), out var catalog))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"{catalogId} not found in Catalog enum values"));
            }
            return catalog;
        }
    }
}
