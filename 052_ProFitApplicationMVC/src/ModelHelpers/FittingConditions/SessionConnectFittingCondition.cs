/*
 * Builds a live fitting condition for a session connect. Fitting data is first copied from a
 * source hearing aid controller to a destination one. The destination's audiogram scenario is then
 * started from the source's audiogram for the given side.
 */
using System.Diagnostics.CodeAnalysis;

using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.UnhandledExceptions;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public class SessionConnectFittingCondition : NewLiveFittingCondition
    {
        /// <summary>
        /// A factory keeps the copy ahead of construction, so the condition is always built on a
        /// destination controller that already holds the copied fitting.
        /// </summary>
        public static MonauralFittingCondition CreateNewSessionConnectFittingCondition(IAudiogramComposer audiogramComposer,
            IMarketedHearingAidController sourceMhac, IMarketedHearingAidController destinationMhac, Side side, [MaybeNull] string otherSideSerialNumber)
        {
            CommonFittingDataFunctions.DoSmartCopyFitting(sourceMhac, destinationMhac, out bool pairingWasCopied);
            // Only a copied pairing raises the app-wide flag; without it the flag is left as it
            // was.
            if (pairingWasCopied)
            {
                // The pairing bridge should now be set to the details we copied from the source -- when we skip pairing
                // from the Program Existing dialog, we need to alert the pairing service (this AUTO-updates the Remote Connection Status UI)
                AppController.Instance.PairingAddressWasSetDuringSessionConnect = true;
            }

            return new SessionConnectFittingCondition(audiogramComposer, sourceMhac, destinationMhac, side, otherSideSerialNumber);
        }
            
        //
        // Private Methods
        //
        private SessionConnectFittingCondition(IAudiogramComposer audiogramComposer, IMarketedHearingAidController sourceMhac,
            IMarketedHearingAidController destinationMhac, Side side, [MaybeNull] string otherSideSerialNumber)
            : base(destinationMhac, side, otherSideSerialNumber, audiogramComposer, false, null)
        {
            // The base call passes false, so NewLiveFittingCondition does not start the new-live
            // scenario from the instrument's thresholds; the audiogram scenario is started once,
            // here, from the source's data.
            var sourcePatientInformation = sourceMhac.HearingAidController.GetComponent<IPatientInformationFeature>();

            IAudiogram fittingAudiogram = sourcePatientInformation.GetAudiogramForSide(side);
            AudiogramSource? audiogramSource = sourcePatientInformation.GetAudiogramSourceForSide(side);
            // The audiogram mode comes from the source's audiogram source for the side; when that
            // source is null, Patient is used.
            AudiogramComposer.StartFitWithCurrentViewAudiogramScenario(side, destinationMhac.HearingAidController.VirtualHearingAid, fittingAudiogram, audiogramSource?.ToAudiogramMode() ?? AudiogramMode.Patient);
        }
    }
}
