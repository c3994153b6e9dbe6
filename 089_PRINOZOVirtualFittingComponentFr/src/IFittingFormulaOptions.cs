using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// The patient and measurement options a fitting formula (DSL v5 in particular) is computed with.
    /// </summary>
    public interface IFittingFormulaOptions : ISerializable, IModelChangeNotifier
    {
        event EventHandler RealEarCouplerDifferenceTypeChanged;

        event EventHandler RealEarUnaidedGainTypeChanged;

        event EventHandler DslioTargetChanged;

        SpectrumDefinition DSLv5InputSpectrumDefinition { get; }

        Spectrum NormalizedHearingLossToEstimatedHearingLossTransform { get; set; }

        RealEarCouplerDifferenceType RealEarCouplerDifferenceType { get; set; }

        Spectrum RealEarCouplerDifference { get; set; }

        RealEarUnaidedGainType RealEarUnaidedGainType { get; set; }

        Spectrum RealEarUnaidedGain { get; set; }

        PatientType PatientType { get; set; }

        bool IsAudiometryTypeInitialized { get; }

        AudiometryType AudiometryType { get; set; }

        Spectrum Thresholds { get; set; }

        bool IsAuditoryBrainstemResponseEnabled { get; set; }

        AuditoryBrainstemResponseType AuditoryBrainstemResponseType { get; set; }

        FittingFormulaOptionsEntityV2 Serialize();

        void Deserialize(FittingFormulaOptionsEntityV2 entity);

        // 096 DSLIOOptions: the options dialog normalizes the options it has written
        /// <summary>
        /// Falls back to the average for an enabled correction that holds no data.
        /// </summary>
        void Validate();
    }
}
