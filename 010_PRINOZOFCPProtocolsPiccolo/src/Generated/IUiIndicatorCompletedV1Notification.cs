/*
 * Read-only view that carries a return code, an indicator identifier, a one-byte request id and a
 * read-only byte list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiIndicatorCompletedV1Notification
	{
		UiEventReturnCodes ReturnCode { get; }

		IndicatorIds IndicatorId { get; }

		byte RequestId { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
