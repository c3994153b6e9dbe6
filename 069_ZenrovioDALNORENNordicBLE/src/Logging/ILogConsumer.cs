/*
 * Exposes one Microsoft.Extensions.Logging ILogger through a read-only Log property.
 */
using Microsoft.Extensions.Logging;


namespace Zenrovio.DALNOREN.NordicBLE.Logging
{
    public interface ILogConsumer
    {
        ILogger Log { get; }
    }
}
