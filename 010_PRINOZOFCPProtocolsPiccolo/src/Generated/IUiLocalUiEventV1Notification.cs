/*
 * Exposes one LocalUiEvents value plus a read-only byte list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiLocalUiEventV1Notification
	{
		LocalUiEvents EventId { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
