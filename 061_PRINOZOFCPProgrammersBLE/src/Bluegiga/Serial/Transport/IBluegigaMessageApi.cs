using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
	/// <summary>
	/// Low-level message exchange over the serial link. It must be disposed asynchronously so the
	/// receiving loop can stop.
	/// </summary>
	public interface IBluegigaMessageApi 
		: IBluegigaEventReceivedHandler,
			IAsyncDisposable
	{
		/// <exception cref="TaskCanceledException">The specified cancellation token has been cancelled.</exception>
		/// <exception cref="OperationCanceledException">The specified cancellation token has been cancelled.</exception>
		public Task<BluegigaMessage> SendMessageAndGetResponseAsync(
			BluegigaMessage requestMessage,
			bool expectResponse = true,
			TimeSpan? durationToWaitForResponse = null,
			CancellationToken cancellationToken = default(CancellationToken));

		/// <summary>
		/// Must complete before any message is sent.
		/// </summary>
		public Task OpenAsync();
		/// <summary>
		/// Stops the task that consumes responses, so messages that arrive afterwards are not
		/// dispatched.
		/// </summary>
		public Task PauseResponseConsumerTaskAsync();
	}
}
