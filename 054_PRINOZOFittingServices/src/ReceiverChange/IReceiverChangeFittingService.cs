using System;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.Fitting.Services.ReceiverChange
{
    /// <summary>
    /// Result of a receiver change. InvalidFeatureAndServices means components need rebuilding
    /// after the change.
    /// </summary>
    public enum ComponentStateAfterReceiverChange
    {
        FullyCompatible,
        InvalidFeatureAndServices,

        // The names the receiver change gives the same two results.
        Unchanged = FullyCompatible,
        Changed = InvalidFeatureAndServices,

        // 042 Commands/Directors: names the commands and directors use
        Invalid = InvalidFeatureAndServices,
        // 096 AcousticOptions: a component compatible before the change, which the receiver change
        // reports as unchanged
        AlreadyCompatible = FullyCompatible,
    }

    public interface IReceiverChangeFittingService : IFittingService
    {
        /// <summary>
        /// binauralSyncKey links the two sides' changes. Skipping the swap-fit step, or suppressing
        /// mirror changes during it, alters the binaural handling.
        /// </summary>
        Task<ComponentStateAfterReceiverChange> ChangeReceiverAsync(Matrix destinationMatrix, IFirmwareControl firmwareControl, AcousticOptionChoices acousticOptionChoices = null, bool skipSwapFitStep = false, IVirtualHearingAidFactory virtualHearingAidFactory = null, Guid? binauralSyncKey = null, bool suppressMirrorChangesForSwapFitStep = false);
        event EventHandler<ReceiverChangeProgressEventArgs> ProgressChanged;
    }
}
