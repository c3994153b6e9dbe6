/*
 * An async operation on an object for the given sides that returns a pair of results.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public delegate Task<IReadOnlyPair<T>> BinauralTaskDelegate<TObject, T>(TObject obj, FittingSide onSides);
}
