/*
 * Supplies the patient's name, whether the birth date is estimated, and the full patient data
 * object.
 */
namespace ProFit.Framework.Communications
{
    using PRINOZO.VirtualFitting.ComponentFramework.Data;

    public interface IPatientDataProvider
    {
        string PatientName { get; }
        bool IsBirthDateEstimated { get; }
        IPatientData GetPatientData();

    }
}
