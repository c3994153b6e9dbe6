/*
 * A cancelable command that exposes its current position and the position it moves to next.
 */
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	public interface IMoveNextCommand<T> : ICancelableCommand
	{
		T NextPosition { get; }
		T CurrentPosition { get; }
	}
}
