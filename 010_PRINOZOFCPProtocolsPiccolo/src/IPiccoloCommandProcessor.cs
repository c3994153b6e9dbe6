/*
 * Declares the contract for sending Piccolo commands and collecting their results. Typed overloads
 * take one to eight IPiccoloCommand<T> instances and return a tuple whose slot types follow the
 * argument order. The Optional variants wrap each slot in OptionalResult<T>. Two overloads accept
 * any number of non-generic IPiccoloCommand values instead: one yields a byte array, the other an
 * IPiccoloExecutedCommandsResponses that is queried per command. Every method is asynchronous and
 * takes an optional cancellation token that defaults to none.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Implementations are reached through IPiccoloProtocol.CommandProcessor.
    /// </summary>
    public interface IPiccoloCommandProcessor
    {
        /// <summary>
        /// Single-command form. The result type T is fixed by the command's type, so callers need
        /// no cast.
        /// </summary>
        Task<T> ExecuteCommandAsync<T>(
            IPiccoloCommand<T> command,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Item1 holds command1's result and Item2 holds command2's; the type parameters tie each
        /// slot to its command at compile time.
        /// </summary>
        Task<(T1, T2)> ExecuteCommandsAsync<T1, T2>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Three commands, with result slots following argument order as in the two-command form.
        /// </summary>
        Task<(T1, T2, T3)> ExecuteCommandsAsync<T1, T2, T3>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            CancellationToken cancellationToken = default);

        Task<(T1, T2, T3, T4)> ExecuteCommandsAsync<T1, T2, T3, T4>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            CancellationToken cancellationToken = default);

        Task<(T1, T2, T3, T4, T5)> ExecuteCommandsAsync<T1, T2, T3, T4, T5>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Same pattern with six commands; the slot types T1 to T6 match command1 to command6.
        /// </summary>
        Task<(T1, T2, T3, T4, T5, T6)> ExecuteCommandsAsync<T1, T2, T3, T4, T5, T6>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            IPiccoloCommand<T6> command6,
            CancellationToken cancellationToken = default);

        Task<(T1, T2, T3, T4, T5, T6, T7)> ExecuteCommandsAsync<T1, T2, T3, T4, T5, T6, T7>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            IPiccoloCommand<T6> command6,
            IPiccoloCommand<T7> command7,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Eight is the largest typed batch. For more commands, or for a count known only at run
        /// time, use the IEnumerable overloads.
        /// </summary>
        Task<(T1, T2, T3, T4, T5, T6, T7, T8)> ExecuteCommandsAsync<T1, T2, T3, T4, T5, T6, T7, T8>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            IPiccoloCommand<T6> command6,
            IPiccoloCommand<T7> command7,
            IPiccoloCommand<T8> command8,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes non-generic commands, which expose only their service, programming-lock
        /// requirement and command bytes. Results therefore come back as a single byte array rather
        /// than as typed per-command values.
        /// </summary>
        Task<byte[]> ExecuteCommandsAsync(
             IEnumerable<IPiccoloCommand> commands,
             CancellationToken cancellationToken = default);


        /// <summary>
        /// Like the two-command ExecuteCommandsAsync, but each tuple slot is an
        /// OptionalResult&lt;T&gt; instead of a bare T.
        /// </summary>
        Task<(OptionalResult<T1>, OptionalResult<T2>)> ExecuteOptionalCommandsAsync<T1, T2>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            CancellationToken cancellationToken = default);

        Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>)> ExecuteOptionalCommandsAsync<T1, T2, T3>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            CancellationToken cancellationToken = default);

        Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            CancellationToken cancellationToken = default);

        Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Six-command optional form; slot n wraps the result type of command n.
        /// </summary>
        Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5, T6>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            IPiccoloCommand<T6> command6,
            CancellationToken cancellationToken = default);

        Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>, OptionalResult<T7>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5, T6, T7>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            IPiccoloCommand<T6> command6,
            IPiccoloCommand<T7> command7,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Largest optional typed batch; slot positions follow argument order.
        /// </summary>
        Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>, OptionalResult<T7>, OptionalResult<T8>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5, T6, T7, T8>(
            IPiccoloCommand<T1> command1,
            IPiccoloCommand<T2> command2,
            IPiccoloCommand<T3> command3,
            IPiccoloCommand<T4> command4,
            IPiccoloCommand<T5> command5,
            IPiccoloCommand<T6> command6,
            IPiccoloCommand<T7> command7,
            IPiccoloCommand<T8> command8,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Optional counterpart for any number of commands. Each result is found by passing its
        /// command back to the returned IPiccoloExecutedCommandsResponses, whose HasCommandResponse
        /// reports whether one exists.
        /// </summary>
        Task<IPiccoloExecutedCommandsResponses> ExecuteOptionalCommandsAsync(
            IEnumerable<IPiccoloCommand> commands,
            CancellationToken cancellationToken = default);
    }
}
