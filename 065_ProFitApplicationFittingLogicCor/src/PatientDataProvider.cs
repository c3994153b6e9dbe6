/*
 * Serves the current client's name and estimated-birth-date flag through one shared
 * IPatientDataProvider, giving an empty name and false when no client is selected.
 */
using ProFit.Framework.Communications;
using ProFit.OfficeSystem;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    public class PatientDataProvider : IPatientDataProvider
    {
        public string PatientName => OfficeSystemRoot.Instance.CurrentClient?.FullName ?? string.Empty;

        public bool IsBirthDateEstimated => OfficeSystemRoot.Instance.CurrentClient?.IsBirthDateEstimated ?? false;

        /// <summary>
        /// Private, so the static Instance is the only object that exists.
        /// </summary>
        private PatientDataProvider()
        {
        }

        public static IPatientDataProvider Instance { get; } = new PatientDataProvider();
        /// <summary>
        /// A new PatientData is built on every call from the birth date and gender managers.
        /// </summary>
        public IPatientData GetPatientData() => new PatientData(BirthDateManager.GetBirthDate(false), GenderManager.GetGender());
    }
}
