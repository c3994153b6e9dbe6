namespace PRINOZO.Common.Logging
{
	/// <summary>
	/// Receives every entry a <see cref="LogDispatcher"/> takes from its source.
	/// </summary>
	public interface ILogConsumer
	{
		void ProcessLogEntry(LogEntry logEntry);
	}
}
