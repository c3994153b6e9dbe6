using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
	/// <summary>
	/// Lets a caller decide when an asynchronous command is finished, for commands whose completion
	/// event is not guaranteed.
	/// </summary>
	public interface IStateAwareAsynchronousTransactionCompletionCondition
	{
		/// <summary>
		/// Optionally allows internal state to be set from the immediate response of the command,
		/// before events for the command are checked.
		/// </summary>
		public bool InitializeCompletionConditionCheckFromResponse(in BluegigaMessage immediateResponse);
		
		/// <summary>
		/// Eventually determines when an asynchronous command is finished.  Should return true if all of the event message
		/// handled by this event handler are complete and no more are expected.
		/// <para/>
		/// <paramref name="finalStatusCode"/> should be set to the final status code determined after the command is complete.
		/// </summary>
		public bool CheckIsTransactionCompleteOnEventReceived(in BluegigaMessage eventResponse, out int? finalStatusCode);
	}
}
