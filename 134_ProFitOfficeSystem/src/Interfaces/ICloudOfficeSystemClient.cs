/*
 * Lets callers check, read and set a client's remote programming identifier.
 */
namespace ProFit.OfficeSystem.Interfaces
{
	public interface ICloudOfficeSystemClient
	{
		bool HasRemoteProgrammingIdentifier();
		string GetRemoteProgrammingIdentifier();
		void SetRemoteProgrammingIdentifier(string identifier);
	}
}
