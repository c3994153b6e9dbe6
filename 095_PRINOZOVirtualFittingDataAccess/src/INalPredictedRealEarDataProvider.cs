using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Real-ear data predicted from the patient's age and gender.
    /// </summary>
    public interface INalPredictedRealEarDataProvider
    {
        Spectrum GetRealEarUnaidedGain(DateTime birthDate, Gender gender);

        Spectrum GetInsertRealEarCouplerDifference(DateTime birthDate, Gender gender);
    }
}
