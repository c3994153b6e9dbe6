/*
 * Declares what a NAL-NL2 target service offers. It gives real-ear corrections from birth date and
 * gender, and gain and maximum-output targets from air and bone threshold spectra, with
 * NalNl2SpectrumDefintion describing the spectrum layout.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper
{
    /// <summary>
    /// The NAL-NL2 targets and predicted real-ear data of one patient, over the NAL-NL2 library.
    /// </summary>
    public interface INalNl2Service
    {
        SpectrumDefinition NalNl2SpectrumDefintion { get; }

        /// <summary>
        /// Both real-ear methods take only birth date and gender, not thresholds or the data given
        /// to Initialize.
        /// </summary>
        Spectrum GetRealEarCouplerDifference(DateTime birthDate, Gender gender);

        Spectrum GetRealEarUnaidedResponse(DateTime birthDate, Gender gender);

        void Initialize(IPatientData patientData, Spectrum airThresholds, Spectrum boneThresholds);

        /// <summary>
        /// A target for one ear takes that ear's air and bone thresholds and the other ear's air
        /// thresholds, plus the input level and whether to use the native binaural correction.
        /// </summary>
        Spectrum GetSpeechInsertionGainTarget(Spectrum thisAirConductionThresholds, Spectrum thisBoneConductionThresholds,
            Spectrum otherAirConductionThresholds, int inputLevel, bool useNativeBinauralCorrection);

        Spectrum GetMaximumPossibleOutputTarget(Spectrum airConductionThresholds, Spectrum boneConductionThresholds);
    }
}
