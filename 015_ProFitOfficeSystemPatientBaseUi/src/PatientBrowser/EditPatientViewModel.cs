/*
 * Shared patient view model built on an existing patient's data container, which is passed to the
 * base unchanged.
 */
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
	public class EditPatientViewModel : PatientViewModelBase
	{
		public EditPatientViewModel(IPatientBasePatientDataContainer patientData) : base(patientData)
		{
		}
	}
}
