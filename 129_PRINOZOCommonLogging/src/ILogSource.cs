using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.Common.Logging
{
	/// <summary>
	/// A queue of accepted entries that a <see cref="LogDispatcher"/> drains to its consumers.
	/// </summary>
	public interface ILogSource : IDequeueOnlySignalingQueue<LogEntry>
	{
	}
}
