/*
 * Exposes one flags byte and a read-only byte list, with nothing settable.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiSelfCheckControlStateChangedV1Notification
	{
		byte Flags { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
