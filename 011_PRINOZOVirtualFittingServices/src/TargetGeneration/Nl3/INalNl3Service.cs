using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Nl3
{
    /// <summary>
    /// The NAL-NL3 speech insertion gain targets of one ear, by input level, over the NAL-NL3 library.
    /// </summary>
    public interface INalNl3Service
    {
        IReadOnlyDictionary<int, Spectrum> GenerateSpeechInsertionGainTargets(IReadOnlyList<int> levels,
            IPatientData patientData, Spectrum thisAirConductionThresholds, Spectrum otherAirConductionThresholds,
            Spectrum thisBoneConductionThresholds = null, Spectrum otherBoneConductionThresholds = null);
    }
}
