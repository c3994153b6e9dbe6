using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// The range and bit layout of a logical parameter's elements, and the items of an enumeration.
    /// </summary>
    public interface IParameterProperties
    {
        double Min { get; }

        double Max { get; }

        byte? SignBitCount { get; }

        byte? IntegerBitCount { get; }

        byte? FractionalBitCount { get; }

        int SizeInBits { get; }

        int EnumerationId { get; }

        /// <summary>Enumerator names and the values that encode them; null for a parameter that is no enumeration.</summary>
        IReadOnlyDictionary<string, int> GetEnumerationValues();

        /// <summary>Enumerator names and their index and id; empty for a parameter that is no enumeration.</summary>
        IReadOnlyDictionary<string, EnumerationItemIdentifiers> GetEnumerationItemIdentifiers();
    }
}
