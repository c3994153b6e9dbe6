using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.Utilities
{
    public interface IListConverter
    {
        /// <summary>Turns a sequence of values into a new list of T, converting each item.</summary>
        List<T> AsList<T>(object obj);
    }
}
