using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Per channel offset of the detected level for broadband input, in dB.
    /// </summary>
    public interface ICompressorTimeConstantOffset
    {
        IReadOnlyList<double> Values { get; }
    }
}
