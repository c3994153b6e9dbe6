using System.Diagnostics.CodeAnalysis;

using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.PatientInfo;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.MVC.Controllers;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    /// <summary>
    /// Condition for an ear fitted from a connected device, with the audiogram taken from the
    /// device's thresholds.
    /// </summary>
    public class NewLiveFittingCondition : MonauralFittingCondition
    {
        public NewLiveFittingCondition(IMarketedHearingAidController mhac, Side side, [MaybeNull] string otherSideSerialNumber,  [NotNull] IAudiogramComposer audiogramComposer, SessionSaveModel initialSessionSaveModel)
            : this(mhac, side, otherSideSerialNumber, audiogramComposer, true, initialSessionSaveModel)
        {
        }

        /// <summary>
        /// Subclasses pass false when they start a different audiogram scenario themselves, since
        /// the composer accepts only one scenario start.
        /// </summary>
        protected NewLiveFittingCondition(IMarketedHearingAidController mhac, Side side, [MaybeNull] string otherSideSerialNumber,
            [NotNull] IAudiogramComposer audiogramComposer, bool startAudiogramScenario, SessionSaveModel initialSessionSaveModel)
            : base(mhac, side, otherSideSerialNumber, audiogramComposer, initialSessionSaveModel)
        {
            // If the scenario is "Starting a new fitting Live" we want the audiogram populated with the thresholds from the instrument - in
            // all other cases, the audiogram has already been calculated wtih all pertinant pieces of information.  If this is called
            // its way after the other constructors, the AudiogramCompoer will through an exception stating that the scenario has already been started
            if (startAudiogramScenario)
            {
                AudiogramComposer.StartNewLiveFittingScenario(side, mhac.HearingAidController.VirtualHearingAid);
            }
        }

        public override FittingInstrumentSource GetContextInitializeInstrumentSource(Side side) => FittingInstrumentSource.Live;
        /// <summary>
        /// Always true, including for session-connect and swap-fit subclasses.
        /// </summary>
        public override bool WasSideOriginallyLive(Side side) => true;
        
        /// <summary>
        /// If the view already exists, the call to SetDefaultView during OpenSession will not prompt the user, true will just allow
        /// the view to be switched.
        /// </summary>
        public override bool IsAudiometerAllowedAsDefaultView => true;
        /// <summary>
        /// A new live fitting has no saved capture, firmware, cable or auto-fit data to restore, so
        /// these return null.
        /// </summary>
        public override RealTimeCaptureCollection GetCapturedRealTimeData(Side side) => null;
        public override FirmwareVersion GetFirmwareVersion() => null;
        public override int? GetRicCableSize() => null;
        public override ProFit.Application.FittingLogicCore.AutoFit.MonauralAutoFitOperationSessionData GetAutoFitOperationSessionData() => null;
        public override ProFit.Application.FittingLogicCore.FittingInstrumentCloudInformation GetCloudInformation(Side side, ICloudServiceManager cloudServiceManager)
        {
            // Null when no cloud service manager is supplied.
            return cloudServiceManager == null ? null : new ProFit.Application.FittingLogicCore.FittingInstrumentCloudInformation(side, false, cloudServiceManager);
        }
    }
}
