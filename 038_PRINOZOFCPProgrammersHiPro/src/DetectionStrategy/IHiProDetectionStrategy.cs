using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Programmers.HiPro.DetectionStrategy
{
    /// <summary>
    /// Finds out whether a HI-PRO answers, and which one.
    /// </summary>
    internal interface IHiProDetectionStrategy
    {
        Task<Tuple<bool, HiProVersion>> IsProgrammerRespondingAsync(ICategorizedLogger logger);
    }
}
