/*
 * Runs a background loop that reads events the server pushes over a separate event stream and
 * passes each one to the matching wired NoahLink controller proxy or to a log callback. Each event
 * starts with a two-byte event id that decides how the rest of the payload is read. NoahLink
 * events then carry a four-byte controller instance id, which is compared with the InstanceId of
 * the left and right proxies. The loop stops when the token is cancelled or the stream reports its
 * end.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.NetProxyInterface.Events;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.NetProxyInterface.NoahLinkWired.Client;

namespace PRINOZO.Common.NetProxyInterface.Client
{
	public class DotNetProxyEventManager
	{
		private readonly CancellationToken _cancellationToken;
		private readonly Stream _eventStream;
		/// <summary>
		/// These callbacks are invoked when each event arrives, so a controller set or cleared
		/// later is picked up; a null result simply fails the id match.
		/// </summary>
		private readonly Func<NoahLinkControllerProxy> _getNoahLinkLeft;
		private readonly Func<NoahLinkControllerProxy> _getNoahLinkRight;
		private readonly Action<LogEntry> _processLogEntry;

		/// <summary>
		/// Wired NoahLink Events
		/// =====================
		/// * Event ID (uint16: to determine program)
		/// * NL ID (uint32, use this to select event you want)
		/// <para />
		/// Low Battery
		/// ============
		/// * Error Message
		/// 
		/// Channel Error
		/// ==============
		/// * Error Message
		/// 
		/// System Error
		/// =============
		/// * Error Message
		/// 
		/// Poweroff
		/// =========
		/// * Poweroff Reason
		/// <para />
		/// Logging
		/// ========
		/// * Log Level
		/// * Source
		/// * Log Message
		/// * CreatedAt (DateTime)
		/// * CreatedAtOffset (Timespan)
		/// </summary>
		public DotNetProxyEventManager(Stream eventStream, Func<NoahLinkControllerProxy> getNoahLinkLeft, Func<NoahLinkControllerProxy> getNoahLinkRight, Action<LogEntry> processLogEntry, CancellationToken cancellationToken)
		{
			_cancellationToken = cancellationToken;
			_eventStream = eventStream;
			_getNoahLinkLeft = getNoahLinkLeft;
			_getNoahLinkRight = getNoahLinkRight;
			_processLogEntry = processLogEntry;

			// The reading task is started but not kept, so every field it uses must already be
			// assigned above this line.
			Task.Run(ReadEvents);
		}

		private async Task ReadEvents()
		{
			// One two-byte buffer is reused for every event id read by the loop.
			var eventIdBytes = new byte[sizeof(ushort)];
			while (!_cancellationToken.IsCancellationRequested)
			{
				// A read of 0 bytes means the server closed the stream, which ends the loop just
				// like cancellation does.
				var resultBytes = await _eventStream.ReadAsync(eventIdBytes, 0, sizeof(ushort), _cancellationToken).ConfigureAwait(false);
				if (resultBytes == 0)
					break;
				// The two bytes are taken in the machine's byte order, as BitConverter reads them,
				// so the sender must write the id the same way.
				await HandleEventAsync((ProxyEventId)BitConverter.ToUInt16(eventIdBytes, 0)).ConfigureAwait(false);
			}
		}

		private async Task HandleEventAsync(ProxyEventId eventId)
		{
			switch (eventId)
			{
				case ProxyEventId.NoahLinkWiredBatteryLow:
				{
					var nlId = await _eventStream.ReadUint32Async(eventId).ConfigureAwait(false);
					// The id is matched against whichever proxy currently holds each side; when
					// neither matches, the rest of the payload is read and discarded.
					if (_getNoahLinkLeft()?.InstanceId == nlId)
					{
						// The getter is called again after the match, so the proxy used is
						// whatever the callback returns at this moment.
						var nl = _getNoahLinkLeft();
						var errorMessage = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
						nl.FireBatteryLowEvent(errorMessage);
					}
					else if (_getNoahLinkRight()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkRight();
						var errorMessage = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
						nl.FireBatteryLowEvent(errorMessage);
					}
					else
						await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);

					break;
				}
				case ProxyEventId.NoahLinkWiredChannelError:
				{
					var nlId = _eventStream.ReadUint32(eventId);
					if (_getNoahLinkLeft()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkLeft();
						var errorMessage = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
						nl.FireChannelErrorEvent(errorMessage);
					}
					else if (_getNoahLinkRight()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkRight();
						var errorMessage = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
						nl.FireChannelErrorEvent(errorMessage);
					}
					else
						await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);

					break;
				}
				case ProxyEventId.NoahLinkWiredPowerOff:
				{
					var nlId = _eventStream.ReadUint32(eventId);
					if (_getNoahLinkLeft()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkLeft();
						// The power-off reason is a single byte cast straight to PowerOffReason.
						var reason = (PowerOffReason)await _eventStream.ReadSingleByteAsync(eventId).ConfigureAwait(false);
						nl.FirePowerOffEvent(reason);
					}
					else if (_getNoahLinkRight()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkRight();
						var reason = (PowerOffReason)await _eventStream.ReadSingleByteAsync(eventId).ConfigureAwait(false);
						nl.FirePowerOffEvent(reason);
					}
					else
						await _eventStream.ReadSingleByteAsync(eventId).ConfigureAwait(false);

					break;
				}
				case ProxyEventId.NoahLinkWiredSystemError:
				{
					var nlId = await _eventStream.ReadUint32Async(eventId).ConfigureAwait(false);
					if (_getNoahLinkLeft()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkLeft();
						var errorMessage = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
						nl.FireSystemErrorEvent(errorMessage);
					}
					else if (_getNoahLinkRight()?.InstanceId == nlId)
					{
						var nl = _getNoahLinkRight();
						var errorMessage = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
						nl.FireSystemErrorEvent(errorMessage);
					}
					else
						await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);

					break;
				}
				case ProxyEventId.LogEntry:
				{
					// The payload order is one log-level byte, the source string, the body string,
					// and then two 8-byte values.
					var message = _eventStream.ReadSingleByte(eventId);
					var logLevel = (LogLevel)message;
					var source = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
					var body = await _eventStream.ReadStringAsync(eventId).ConfigureAwait(false);
					// The first long is a DateTime in its binary form, which DateTime.FromBinary
					// turns back into a value that keeps its DateTimeKind.
					var createdTicksBytes = await _eventStream.ReadAndVerifyBytesAsync(eventId, sizeof(long)).ConfigureAwait(false);
					var createdTicks = BitConverter.ToInt64(createdTicksBytes, 0);
					// The second long is the UTC offset in ticks; for example, 36,000,000,000
					// ticks gives an offset of one hour.
					var offsetTicksBytes = await _eventStream.ReadAndVerifyBytesAsync(eventId, sizeof(long)).ConfigureAwait(false);
					var offsetTicks = BitConverter.ToInt64(offsetTicksBytes, 0);
					var logEntry = new LogEntry(source, logLevel, body, new DateTimeOffset(DateTime.FromBinary(createdTicks), TimeSpan.FromTicks(offsetTicks)));
					_processLogEntry(logEntry);
					break;
				}
				default:
					// Payload length depends on the id, so an unknown id cannot be skipped. The
					// exception leaves ReadEvents and ends the loop.
					throw new ArgumentOutOfRangeException(nameof(eventId));
			}
		}
	}
}
