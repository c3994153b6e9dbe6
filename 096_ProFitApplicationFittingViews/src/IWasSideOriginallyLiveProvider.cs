/*
 * Answers, for each fitting side, whether that side was originally live.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
	public interface IWasSideOriginallyLiveProvider
	{
		bool WasSideOriginallyLive(FittingSide side);
	}
}
