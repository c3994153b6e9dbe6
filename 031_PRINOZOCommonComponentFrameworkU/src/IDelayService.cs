using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Waiting, replaceable where tests must not really wait.
    /// </summary>
    public interface IDelayService
    {
        void Delay(TimeSpan timeout);

        Task DelayAsync(TimeSpan delay);

        Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken);
    }
}
