using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Target spectra per input level category, with the patient and formula they were made for.
    /// </summary>
    public interface ITarget : IReadOnlyDictionary<InputLevelCategory, FittingSpectrum>
    {
        IPatientData PatientData { get; }

        bool IsLinear { get; }

        FittingFormulaName FittingFormulaName { get; }

        bool CreatedManually { get; set; }
    }
}
