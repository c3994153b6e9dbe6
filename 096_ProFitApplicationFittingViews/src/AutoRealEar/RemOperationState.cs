/*
 * The lifecycle states reported by a real-ear operation's State property.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
	public enum RemOperationState
	{
		Ready,

		Executing,

		Stopping,

		Stopped,

		Error,

		Complete
	}
}
