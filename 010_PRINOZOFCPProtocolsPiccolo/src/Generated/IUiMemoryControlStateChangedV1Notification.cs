/*
 * Getter-only view of five boolean states, an index byte and a bitmap byte, with the bytes
 * returned as a read-only list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiMemoryControlStateChangedV1Notification
	{
		bool E2eAtrActive { get; }

		bool AtrActive { get; }

		bool AutoSwitchActive { get; }

		bool DnnSeActive { get; }

		bool DemoActive { get; }

		byte Index { get; }

		byte TinnitusEnableBitmap { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
