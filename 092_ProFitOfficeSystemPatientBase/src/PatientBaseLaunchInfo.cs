/*
 * Holds PatientBase launch details. The constructor records the module id and sets Action to null,
 * and both values can be set only inside the class; an empty token type sits alongside.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using ProFit.OfficeSystem.PatientBase.Common;

	public class PatientBaseLaunchInfo : IPatientBaseLaunchInfo
	{
		
		public PatientBaseLaunchInfo(int moduleId, IPatientBaseActionToken actionToken)
		{
			ModuleId = moduleId;
            Action = null;
		}

        public IPatientBaseAction Action
        {
            get;
            private set;
        }

        public int ModuleId
        {
            get;
            private set;
        }
	}

	public class PatientBaseActionToken : IPatientBaseActionToken
	{
		public PatientBaseActionToken()
		{
		}
	}
}
