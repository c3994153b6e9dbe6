using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Inputs shared by the hearing model and the target calculation.
    /// </summary>
    public interface IModelAndTargetParameters
    {
        // Amount of air-bone gap correct (in percentage)
        int AirBoneGapCorrectionPercentage { get; set; }

        // Average Input Level
        int AverageInputLevel { get; }

        // Binaural correction (for S&I - Tinnitus Treatment)
        int BinauralCorrection { get; set; }

        // Coupler Mode defines type of coupler/earmold being used
        CouplerMode Coupler { get; set; }

        // Selected fitting formula
        event EventHandler<FittingFormulaChangedEventArgs> FittingFormulaChanged;

        FittingFormulaName FittingFormula { get; set; }
        /// <summary>
        /// Null when no adjustment hash is available.
        /// </summary>
        int? FittingFormulaAdjustmentHashCode { get; }
        bool ForcesRealEarResponse { get; }
        /// <summary>
        /// Raised when the response display switches to real ear.
        /// </summary>
        event EventHandler SwitchedToRealEarResponse;

        // Defines if the fitting simulation will be using speech stimulus or pure tones.
        InputStimulusType InputStimulus { get; set; }

        // Input level unit for input levels text and patient adjustment.
        LevelUnit LevelUnit { get; set; }

        int LoudInputLevel { get; }
        int SoftInputLevel { get; }
        PatientAgeGroup PatientAgeGroup { get; }

        // Max input level
        int MaxLevel { get; }

        void BindToInstrument(IVirtualHearingAid vha);

        /// <summary>
        /// Drops the override so the configured input stimulus is used again.
        /// </summary>
        void ClearInputStimulusOverride();

        void Dispose();
    }
}
