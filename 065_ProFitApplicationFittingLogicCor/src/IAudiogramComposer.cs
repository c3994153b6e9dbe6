/*
 * Sets up one side's audiogram through four scenarios: a live fitting, a previous fitting's
 * audiogram and mode, a simulated hearing aid controller, or audiogram data deserialized from an
 * office system. Afterward, the main audiogram and its mode can be read and replaced per side.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingLogicCore
{
    public interface IAudiogramComposer
    {
        void StartNewLiveFittingScenario(Side side, IVirtualHearingAid virtualHearingAid);
        void StartFitWithCurrentViewAudiogramScenario(Side side, IVirtualHearingAid virtualHearingAid, IAudiogram audiogramFromPreviousFitting, AudiogramMode audiogramModeFromPreviousFitting);
        void StartSimulatedFittingScenario(Side side, PRINOZO.Fitting.HearingAid.IHearingAidController hearingAidController);
        void StartLoadedFromOfficeSystemFittingScenario(Side side, IVirtualHearingAid virtualHearingAid, IAudiogram deserializedAudiogram, AudiogramMode deserializedAudiogramMode);
        /// <summary>
        /// The resolution is nullable, so a caller may run the check without choosing a resolution.
        /// </summary>
        void CheckForAudiogramConflict(Side side, AudiogramConflictResolution? conflictResolution);
        IAudiogram GetMainAudiogram(Side side);
        void SetMainAudiogram(Side side, IAudiogram audiogram, AudiogramMode audiogramMode);
        AudiogramMode GetMainAudiogramMode(Side side);
    }
}
