/*
 * Carries a raw flags byte and a strength value of type MnrBnrNoiseReductionStrengthSettings, plus
 * read-only bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiNoiseReductionControlStateChangedV1Notification
	{
		byte Flags { get; }

		MnrBnrNoiseReductionStrengthSettings Strength { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
