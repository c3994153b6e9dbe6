using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection
{
	/// <summary>
	/// Puts DFA updating tasks in a queue, ensuring that they run after each other.
	/// </summary>
	public class UserControlTaskManager
	{
		#region Constructor

		public UserControlTaskManager()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Tasks must be unstarted (cold); this class calls Start, and a task that has already
		/// started throws.
		/// </summary>
		public void QueueTask(Task task)
		{
			_tasks.Enqueue(task);

			ExecuteTasks();
		}

		#endregion

		#region Private Methods

		private void ExecuteTasks()
		{
			lock (_lockObject)
			{
				// Only one task runs at a time; the continuation of the running task starts the
				// next one.
				if (_executing || _tasks.Count == 0)
				{
					return;
				}

				_executing = true;

				if (_tasks.TryDequeue(out var task))
				{
					// The continuation runs even when the task faults, so one failure does not
					// stall the queue.
					task.ContinueWith(t =>
					{
						// Cleared outside the lock; the locked re-entry in ExecuteTasks then picks
						// up the next task.
						_executing = false;

						ExecuteTasks();
					});

					task.Start();
				}
				else
				{
					//Edge case - if we couldn't dequeue an element
					_executing = false;
				}
			}
		}

		#endregion

		#region Private Fields

		private bool _executing;
		private readonly ConcurrentQueue<Task> _tasks = new ConcurrentQueue<Task>();
		private readonly object _lockObject = new object();

		#endregion
	}
}
