using System;
using System.Threading.Tasks;

namespace ProFit.Application.FittingViews
{
    public interface ICurrentMemoryIndexProvider
    {
        int CurrentMemoryIndex { get; }

        Task SetCurrentMemoryIndexAsync(int memoryIndex);

        /// <summary>
        /// Two async setters, one plain and one with mediation; callers should await either before
        /// reading CurrentMemoryIndex.
        /// </summary>
        Task SetCurrentMemoryIndexWithMediationAsync(int memoryIndex);

        event EventHandler CurrentMemoryIndexChanged;

        /// <summary>
        /// Sets whether the Fit Monitor is being used for reports
        /// </summary>
        bool IsForReports { get; set; }
    }
}
