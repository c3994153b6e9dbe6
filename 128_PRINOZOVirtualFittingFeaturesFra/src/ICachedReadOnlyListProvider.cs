using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    /*
    Interface to allow a cached read-only list to be retrieved if it exists
    */
    public interface ICachedReadOnlyListProvider
    {
        /// <summary>
        /// Exposed as IReadOnlyList, so callers can index the cached list without copying it.
        /// </summary>
        IReadOnlyList<double> ReadOnlyList { get; }
    }
}
