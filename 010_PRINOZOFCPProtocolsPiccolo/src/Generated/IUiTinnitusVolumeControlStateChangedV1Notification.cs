/*
 * Declares a mute flag with index, level and default-value bytes. All are getters, and the bytes
 * come back read-only.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiTinnitusVolumeControlStateChangedV1Notification
	{
		bool Muted { get; }

		byte Index { get; }

		byte Level { get; }

		byte DefaultValue { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
