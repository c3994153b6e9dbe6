/*
 * Office-system user that initializes itself and fetches its data only while PatientBase is
 * connected.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	public class PatientBaseOfficeSystemUser : OfficeSystemUser
	{
		public PatientBaseOfficeSystemUser()
		{
			this.Initialize();
			if (PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				this.Fetch();
			}
		}
	}
}
