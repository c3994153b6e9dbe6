/*
 * Wraps a NavigationCompletionState so navigation outcomes compare by state. Failed, Cancelled and
 * Succeeded build a new instance on each access, so equality and the ordering operators compare
 * the wrapped enum values rather than references.
 */
using System;
using ProFit.Application.MVC.Controllers;

namespace ProFit.Application.MVC
{
    public class NavigationResult
    {
        public NavigationResult(NavigationCompletionState enumValue)
        {
            CompletionState = enumValue;
        }

        public NavigationCompletionState CompletionState { get; }

        public static NavigationResult Failed => new NavigationResult(NavigationCompletionState.Failed);

        public static NavigationResult Cancelled => new NavigationResult(NavigationCompletionState.Cancelled);

        public static NavigationResult Succeeded => new NavigationResult(NavigationCompletionState.Succeeded);

        public override string ToString()
        {
            return CompletionState.ToString();
        }

        public sealed override bool Equals(object obj)
        {
            // Two results are equal when both are NavigationResult and hold the same state; any
            // other object gives false.
            return obj is NavigationResult other && CompletionState == other.CompletionState;
        }

        public sealed override int GetHashCode()
        {
            // The hash is built from the state alone, matching Equals.
            return HashCode.Combine(CompletionState);
        }

        public static bool operator ==(NavigationResult left, NavigationResult right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NavigationResult left, NavigationResult right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Ordering follows the numeric order of the NavigationCompletionState members.
        /// </summary>
        public static bool operator <(NavigationResult left, NavigationResult right)
        {
            return left.CompletionState < right.CompletionState;
        }

        public static bool operator >(NavigationResult left, NavigationResult right)
        {
            return left.CompletionState > right.CompletionState;
        }
    }
}
