/*
 * A settable flag that suspends automatic graph centering while it is true.
 */
namespace ProFit.Application.FittingViews
{
	public interface ISuspendGraphAutoCentering
	{
		bool IsGraphAutoCenteringSuspended { get; set; }
	}
}
