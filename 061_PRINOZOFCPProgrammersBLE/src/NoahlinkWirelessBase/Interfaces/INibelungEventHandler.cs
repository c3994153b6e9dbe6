/*
 * Holds the async event handler delegate used by Nibelung connection events.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

public interface INibelungEventHandler
{
	public delegate Task AsyncEventHandler<T>(object? sender, T args, CancellationToken cancellationToken);
}
