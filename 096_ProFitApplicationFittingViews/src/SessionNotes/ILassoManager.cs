/*
 * Receives the items caught by a lasso selection so they can be processed.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.SessionNotes
{
    public interface ILassoManager
    {
        void ProcessLassoedItems(IEnumerable<ILassoable> lassoedItems);
    }
}
