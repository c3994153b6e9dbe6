/*
 * Declares best-fit, initial-fit and target-match operations that work on all presets or a single
 * one, with binaural variants, including tinnitus and streaming. Events report a fit starting and
 * completing and changes in availability. Two further events ask the user a yes or no question
 * about reserve gain.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace ProFit.Application.FittingLogicCore
{
    public interface IBestFitter
    {
        // Event triggered when BestFitAll availability changes.
        event EventHandler BestFitAllAvailableChanged;

        event EventHandler<BestFitCompleteEventArgs> BestFitComplete;
        event EventHandler<BestFitStartingEventArgs> BestFitStarting;
        event EventHandler BestFitSingleAvailableChanged;
        event BooleanUserInputEventHandler NeedsPermissionToModifyReserveGain;
        event BooleanUserInputEventHandler OperationOverrideUseOfReserveGain;

        bool BestFitAllAvailable { get; }
        bool BestFitSingleAvailable { get; }
        bool TargetMatchTinnitusAvailable { get; }

        /// <summary>
        /// binauralGuid defaults to null, so callers may omit it here, while BestFitSingle requires
        /// the argument even though it may be null.
        /// </summary>
        void BestFitAll(bool isBinauralBestFit, Guid? binauralGuid = null);
        void BestFitSimulationInitialize(bool isBinaural, Guid? binauralGuid, PatientAgeGroup patientAgeGroup);
        void BestFitSingle(bool isBinauralBestFit, Guid? binauralGuid);
        Task ExitTestModeDuringReadAsync();
        /// <summary>
        /// setEnvironmentsToDefaults is true unless passed, and binauralGuid defaults to null.
        /// </summary>
        void InitialExperienceLevelBestFit(bool enableMpoBoost, bool setEnvironmentsToDefaults = true, Guid? binauralGuid = null);
        void InitialFitAll(GainExperience initialExperinceLevel);
        void ResetReserveGainPromptCache();
        void TargetMatchAll(bool isBinaural, Guid? binauralGuid);
        void TargetMatchSingle(bool isBinaural, Guid? binauralGuid);
        void TargetMatchTinnitus();
        void TargetMatchStreaming(bool isBinaural, Guid? binauralGuid);
    }
}
