/*
 * Fitting condition for a simulated instrument. It starts the composer's simulated scenario, then
 * sets the instrument's indicator speech language from the user's general preferences. It reports
 * no firmware, real-time, cable or auto-fit data, is never originally live and does not allow the
 * audiometer as the default view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Indicators;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public class SimulatedInstrumentFittingCondition : MonauralFittingCondition
    {
        public SimulatedInstrumentFittingCondition(IMarketedHearingAidController mhac, Side side, [NotNull] IAudiogramComposer audiogramComposer)
            : base(mhac, side, null, audiogramComposer, null)
        {
            AudiogramComposer.StartSimulatedFittingScenario(side, mhac.HearingAidController);

            // Any failure while reading the preference or setting the language is logged and
            // swallowed. The condition is still constructed, with the audiogram scenario already
            // started.
            try
            {
                GeneralTabUserPreferencesFacade generalPreferences = new GeneralTabUserPreferencesFacade();
                IndicatorSpeechLanguage indicatorSpeechLanguage = generalPreferences.VoiceLanguage.IndicatorSpeechLanguage;
                
                mhac.HearingAidController.VirtualHearingAid.GetComponent<IIndicatorsFeature>().SpeechLanguageAdjustment.Position = indicatorSpeechLanguage;
            }
            catch (Exception e)
            {
                Logger.Common().BindCategory(this).Error(string.Format(CultureInfo.InvariantCulture, "SpeechLanguageAdjustment set failed.\nMessage: {0}\nStack Trace: {1}", e.Message, e.StackTrace));
            }
        }

        public override FittingInstrumentSource GetContextInitializeInstrumentSource(Side side) => FittingInstrumentSource.Simulated;
        public override bool WasSideOriginallyLive(Side side) => false;

        /// <summary>
        /// Unlike the live and office-system conditions, which return true here, simulated fittings
        /// do not allow the audiometer as the default view.
        /// </summary>
        public override bool IsAudiometerAllowedAsDefaultView => false;
        
        public override RealTimeCaptureCollection GetCapturedRealTimeData(Side side) => null;

        public override FirmwareVersion GetFirmwareVersion() => null;

        public override int? GetRicCableSize() => null;
        public override MonauralAutoFitOperationSessionData GetAutoFitOperationSessionData() => null;
    }
}
