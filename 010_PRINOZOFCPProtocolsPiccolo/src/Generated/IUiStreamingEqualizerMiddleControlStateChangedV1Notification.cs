/*
 * Exposes a flags byte and a level byte, both read-only, with GetBytes returning a read-only list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreamingEqualizerMiddleControlStateChangedV1Notification
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
