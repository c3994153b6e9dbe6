/*
 * Exposes a flags byte and a level byte, without setters, plus a read-only byte list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreamingEqualizerTrebleControlStateChangedV1Notification
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
