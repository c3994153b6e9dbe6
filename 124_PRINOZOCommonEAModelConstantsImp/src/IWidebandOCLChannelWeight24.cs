using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// Per channel weighting of the wideband output limit, in dB.
    /// </summary>
    public interface IWidebandOCLChannelWeight24
    {
        IReadOnlyList<double> Values { get; }
    }
}
