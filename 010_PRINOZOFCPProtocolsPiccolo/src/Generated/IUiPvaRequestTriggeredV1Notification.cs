/*
 * Carries no fields beyond its bytes, which are exposed as a read-only list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiPvaRequestTriggeredV1Notification
	{
		IReadOnlyList<byte> GetBytes();
	}
}
