/*
 * Carries a row's index, name, current fitting side and a status for each side, as plain
 * auto-properties whose setters raise no change notification.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingSummary
{
	public class BoolPerSideViewModel : PropertyChangedViewModel
	{
		public int Index { get; set; }

		public string Name { get; set; }

		public FittingSide CurrentSide { get; set; }

		public BoolPerSideStatus RightStatus { get; set; }

		public BoolPerSideStatus LeftStatus { get; set; }
	}
}
