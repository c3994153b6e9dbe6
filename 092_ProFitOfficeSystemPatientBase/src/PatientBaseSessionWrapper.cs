/*
 * Wraps one PatientBase session. Each Actions access builds a new actions wrapper over the
 * session's actions, and CreateDate reports the session date.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.OfficeSystem.PatientBase.Common;

	public class PatientBaseSessionWrapper : ISession
	{
		public PatientBaseSessionWrapper(IPatientBaseSession session)
		{
			_session = session;
		}

		public IActions Actions
		{
			get
			{
				// Reads the session directly, so check IsSet first.
				return new PatientBaseActionsWrapper(_session.Actions);
			}
		}

		public DateTime CreateDate 
		{
			get
			{
				return _session.SessionDate;
			}
		}

		public bool IsSet()
		{
			return _session != null;
		}

		private IPatientBaseSession _session;
	}
}
