/*
 * Creates one visibility manager per fitting side, each given an updates client. The response
 * curve and target curve managers have interfaces of their own. The audiogram curve manager is
 * returned as the base IVisibilityManager type.
 */
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Framework.Components;
using ProFit.Application.Main;

namespace ProFit.Application.FittingViews
{
	public interface IVisibilityManagerFactory
	{
		IResponseCurvesVisibilityManager CreateResponseCurveVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, FittingSide side);
		ITargetCurvesVisibilityManager CreateTargetCurveVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient, FittingSide side);
		IVisibilityManager CreateAudiogramCurveVisibilityManager(IAudiogramCurvesVisibilityUpdatesClient updatesClient, FittingSide side);
	}
}
