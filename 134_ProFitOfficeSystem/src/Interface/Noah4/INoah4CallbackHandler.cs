namespace ProFit.OfficeSystem.Interface.Noah4
{
	/// <summary>
	/// Answers the questions Noah 4 asks the running module: may it disconnect, may the patient be
	/// switched.
	/// </summary>
	public interface INoah4CallbackHandler
	{
		bool AcceptToDisconnect();
		bool CanSwitchPatient();
	}
}
