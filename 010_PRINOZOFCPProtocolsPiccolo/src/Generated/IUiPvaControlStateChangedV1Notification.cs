/*
 * Exposes one raw flags byte plus the bytes as a read-only list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiPvaControlStateChangedV1Notification
	{
		byte Flags { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
