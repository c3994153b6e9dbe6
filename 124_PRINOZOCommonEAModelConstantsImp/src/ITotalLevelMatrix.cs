using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Weights of the input bins in the total input level, in Q8 (256 is one).
    /// </summary>
    public interface ITotalLevelMatrix
    {
        IReadOnlyList<double> Values { get; }
    }
}
