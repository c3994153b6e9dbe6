using System;
using System.Collections.Generic;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// What one side's swap fit reads of, and asks of, the other side's swap fit.
    /// </summary>
    public interface ISwapFitSideSynchronizer
    {
        /// <summary>
        /// Null when no binaural synchronization is in progress.
        /// </summary>
        Guid? BinauralSynchronizationKey { get; }

        bool AcousticOptionsHaveChanged { get; }

        void CopySettingsForAllSubServices(bool isDuringReceiverChange, bool eitherSideAcousticOptionsHaveChanged, IReadOnlyList<PresetMapping> presetMap);
    }
}
