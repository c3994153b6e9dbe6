/*
 * Lets a view read and change which fitting side is current.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DataLogging
{
	public interface ISideSwitchingSupport
	{
		FittingSide CurrentSide { get; set; }
	}
}
