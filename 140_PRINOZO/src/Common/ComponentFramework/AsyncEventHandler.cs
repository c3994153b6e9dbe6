using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// An event handler that raisers can await, with a cancellation token passed along.
    /// </summary>
    public delegate Task AsyncEventHandler<in T>(object sender, T argument, CancellationToken cancellationToken);

    /// <summary>
    /// An awaitable event handler without event data.
    /// </summary>
    public delegate Task AsyncEventHandler(object sender, CancellationToken cancellationToken);
}
