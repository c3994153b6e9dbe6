/*
 * Shared patient view model built on a new container with Gender preset to 2.
 */
namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    public class AddPatientViewModel : PatientViewModelBase
    {
        public AddPatientViewModel() : base(new PatientBasePatientDataContainer{Gender = 2})
        {
        }
    }
}
