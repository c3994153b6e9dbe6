using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
	/// <summary>
	/// Serializes commands to the dongle and pairs each one with its immediate response and any
	/// following events. Events unrelated to a command are still raised through EventReceived.
	/// </summary>
	public interface IBluegigaCommandTransactionAgent
		: IBluegigaEventReceivedHandler
	{
		/// <summary>
		/// Invoke a command whose response is sent immediately after the command request is processed.
		/// </summary>
		/// <returns>
		/// A response containing the "immediate return code" and the payload (if supplied by the firmware).
		/// </returns>
		/// <exception cref="TaskCanceledException">The specified cancellation token has been cancelled.</exception>
		/// <exception cref="OperationCanceledException">The specified cancellation token has been cancelled.</exception>
		public Task<IImmediateResponseCommandTransaction> ExecuteSynchronousCommandAsync(
			IBluegigaRequestWithImmediateResponse command,
			CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Used for asynchronous commands that return the "immediate response" as "success" or "fail"
		/// depending on error checking done before the firmware executes the command, then do their work some time
		/// later to report the actual result of the operation.
		/// </summary>
		public Task<IAsynchronousProcedureTransaction<TEvent>> ExecuteAsynchronousCommandAsync<TEvent>(
			IAsynchronousCommand<TEvent> command,
			CancellationToken cancellationToken = default(CancellationToken),
			TimeSpan? timeout = null)
			where TEvent : IBluegigaEventResponse;

		/// <summary>
		/// Operates in a manner similar to <see cref="ExecuteAsynchronousCommandAsync{TEvent}(IAsynchronousCommand{TEvent}, CancellationToken, TimeSpan?)"/>,
		/// but in scenarios where the asynchronous ("waiting") event for the completed command is not guaranteed, the caller
		/// can use the second argument to cause the transaction to wait for specific event responses from the dongle before 
		/// completing the transaction.
		/// 
		/// To do this, an implementation of <see cref="IStateAwareAsynchronousTransactionCompletionCondition"/> is passed in
		/// as the second argument. 
		/// </summary>
		public Task<IAsynchronousProcedureTransaction<TEvent>> ExecuteAsynchronousCommandWithCompletionConditionAsync<TEvent>(
			IAsynchronousCommand<TEvent> command,
			IStateAwareAsynchronousTransactionCompletionCondition completionCondition,
			CancellationToken cancellationToken = default(CancellationToken),
			TimeSpan? timeout = null)
			where TEvent : IBluegigaEventResponse;
	}
}
