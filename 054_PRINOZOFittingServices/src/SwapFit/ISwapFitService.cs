using System;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// Copies the fitting of a source hearing aid onto this side's hearing aid.
    /// </summary>
    public interface ISwapFitService
    {
        /// <summary>
        /// Captures the acoustic options before the copy; needed before choices are passed to
        /// <see cref="CopySettingsFromAsync"/>.
        /// </summary>
        void CaptureInitialState();

        Task CopySettingsFromAsync(IVirtualHearingAid sourceVirtualHearingAid, IFirmwareControl firmwareControl, Matrix destinationMatrix, AcousticOptionChoices acousticOptionChoices = null, bool isDuringReceiverChange = false, Guid? binauralSyncKey = null);

        event EventHandler<SwapFitProgressEventArgs> ProgressChanged;
    }
}
