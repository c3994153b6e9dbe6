/*
 * Indexes a PatientBase session list as ISessions without copying it, so changes to the list show
 * through. GetSession wraps the item at the index on every call.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using System.Collections.Generic;

	using ProFit.OfficeSystem.PatientBase.Common;

	public class PatientBaseSessionsWrapper : ISessions
	{

		public PatientBaseSessionsWrapper(IList<IPatientBaseSession> sessions)
		{
			_sessions = sessions;
		}

		public int Count
		{
			get
			{
				// Reads the list directly, so check IsSet first.
				return _sessions.Count;
			}
		}

		public ISession GetSession(int index)
		{
			return new PatientBaseSessionWrapper(_sessions[index]);
		}

		public bool IsSet()
		{
			return _sessions != null;
		}

		private IList<IPatientBaseSession> _sessions;
	}
}
