/*
 * Exposes a flags byte and a level byte, both getter-only, plus read-only bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStreamingEqualizerBassControlStateChangedV1Notification
	{
		byte Flags { get; }

		byte Level { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
