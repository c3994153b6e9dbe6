/*
 * Wraps a PatientBase user. With no user, Name is empty, GetSetupData returns null and
 * SetSetupData does nothing.
 */
using ProFit.OfficeSystem.PatientBase.Common;
using System.Xml;

namespace ProFit.OfficeSystem.PatientBase
{
	public class PatientBaseUserWrapper : IUser
	{

		public PatientBaseUserWrapper(IPatientBaseUser user)
		{
			_user = user;
		}

		public string Name
		{
			get
			{
				if (!IsSet())
				{
					return string.Empty;
				}
				// The name reported is the user's Id as a string.
				return _user.Id.ToString();
			}
		}

		public byte[] GetSetupData()
		{
			if (!IsSet())
			{
				return null;
			}
			// The data is fetched through the root's office system rather than the wrapped user,
			// so the user only decides whether the call happens.
			return PatientBaseRoot.Instance.PatientBaseOfficeSystem.GetSetupData();
		}

		public void SetSetupData(XmlDocument preferencesDocument)
		{
			if (!IsSet())
			{
				return;
			}
			PatientBaseRoot.Instance.PatientBaseOfficeSystem.SetSetupData(preferencesDocument);
		}

		public bool IsSet()
		{
			return _user != null;
		}

		private IPatientBaseUser _user;
	}
}
