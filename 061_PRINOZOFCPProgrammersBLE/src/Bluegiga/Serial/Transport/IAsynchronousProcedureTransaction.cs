using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
	/// <summary>
	/// Combines the immediate acceptance response with the events that arrived later for the same
	/// procedure.
	/// </summary>
	public interface IAsynchronousProcedureTransaction<T>
		: IImmediateResponseCommandTransaction
		where T : IBluegigaEventResponse
	{
		/// <summary>
		/// Complete list of event responses obtained over the lifetime of the GATT procedure.
		/// </summary>
		public IReadOnlyList<T> EventResponses { get; }

		/// <summary>
		/// E.g. "result" for procedure completion, or whatever we last receive.
		/// </summary>
		public int FinalReturnCode { get; }
	}
}
