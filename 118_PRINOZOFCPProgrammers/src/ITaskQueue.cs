using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Interface for classes that allow queueing simple tasks such as actions and functions with the return type of
    /// the function passed to the method overload of <see cref="RunTaskAsync{T}(System.Func{T})"/>
    /// </summary>
    public interface ITaskQueue
    {
        /// <summary>
        /// Runs a task asynchronously through the queue.
        /// </summary>
        /// <param name="action">The action to run.</param>
        /// <returns>A task representing the asynchronous task run operation.</returns>
        Task RunTaskAsync(Action action);

        /// <summary>
        /// Runs a task asynchronously through the queue.
        /// </summary>
        /// <param name="func">The function to run.</param>
        /// <returns>A task representing the asynchronous task run operation.</returns>
        Task RunTaskAsync(Func<Task> func);

        /// <summary>
        /// Runs a task asynchronously through the queue producing a result.
        /// </summary>
        /// <typeparam name="T">The type of the result of the task.</typeparam>
        /// <param name="func">The function to run.</param>
        /// <returns>A task that represents the asynchronous task run operation. The task result contains the result of the specified task.</returns>
        Task<T> RunTaskAsync<T>(Func<T> func);

        /// <summary>
        /// Runs a task asynchronously through the queue producing a result.
        /// </summary>
        /// <typeparam name="T">The type of the result of the task.</typeparam>
        /// <param name="func">The function to run.</param>
        /// <returns>A task that represents the asynchronous task run operation. The task result contains the result of the specified task.</returns>
        Task<T> RunTaskAsync<T>(Func<Task<T>> func);
    }
}
