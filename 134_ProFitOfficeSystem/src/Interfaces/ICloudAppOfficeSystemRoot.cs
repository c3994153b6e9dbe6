/*
 * Declares a single read-only flag for remote programming integration support.
 */
namespace ProFit.OfficeSystem.Interfaces
{
	public interface ICloudAppOfficeSystemRoot
	{
		bool SupportsRemoteProgrammingIntegration { get; }
	}
}
