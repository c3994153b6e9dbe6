/*
 * Per-side user-control settings for one named feature: a gesture function and ear-to-ear data for
 * each side.
 */
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls
{
	public class FeatureBasedUserControlModel
	{
		public string Name { get; }

		public Pair<UserControlEarToEarData> EarToEarData { get; }

		public Pair<UserControlFunction> Gestures { get; }

		public FeatureBasedUserControlModel(string name)
		{
			Name = name;
			// Both sides start disabled. Each side gets its own empty ear-to-ear data instance.
			Gestures = new Pair<UserControlFunction>(UserControlFunction.Disabled, UserControlFunction.Disabled);
			EarToEarData = new Pair<UserControlEarToEarData>(new UserControlEarToEarData(), new UserControlEarToEarData());
		}
	}
}
