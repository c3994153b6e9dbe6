/*
 * Connection status of a real-ear tool; Disconnected is the enum's default value.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemToolConnectionStatus
	{
		Disconnected,
		Unknown,
		Connected
	}
}
