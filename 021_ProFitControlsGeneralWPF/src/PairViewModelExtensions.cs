/*
 * Wraps a pair's Left and Right in a new PairViewModel; a null pair gives a default one.
 */
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
	public static class PairViewModelExtensions
	{
		public static PairViewModel<T> ToViewModel<T>(this IReadOnlyPair<T> pair)
		{
			if (pair == null)
				return new PairViewModel<T>();

			return new PairViewModel<T>(pair.Left, pair.Right);
		}
	}
}
