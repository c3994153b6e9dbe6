using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The highest value each tinnitus band of a preset may take.
    /// </summary>
    public interface ITinnitusReadOnlyMaximumValueAccess
    {
        IReadOnlyList<int> TinnitusBandMaximumValues { get; }
    }
}
