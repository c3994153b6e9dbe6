/*
 * Getter-only view of five boolean status values, with the notification's bytes returned as a
 * read-only list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IUiStatusChangedV1Notification
	{
		bool Ready { get; }

		bool FeatureInProgress { get; }

		bool IndicatorInProgress { get; }

		bool GmrSensorActive { get; }

		bool LocalUiReady { get; }

		IReadOnlyList<byte> GetBytes();
	}
}
