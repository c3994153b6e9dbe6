/*
 * Exposes a flags byte and a WindReductionStrengthSettings strength, with the bytes as a read-only
 * list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiWindReductionControlStateChangedV1Notification
	{
		byte Flags { get; }

		WindReductionStrengthSettings Strength { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
