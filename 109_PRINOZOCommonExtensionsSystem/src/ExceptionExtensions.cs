/*
 * Helpers that peel single-exception AggregateException wrappers and search an exception's
 * InnerException chain for a given type.
 */
using System;
using System.Runtime.ExceptionServices;

namespace PRINOZO.Common.Extensions.System
{
    public static class ExceptionExtensions
    {
        public static Exception UnwrapAggregateException(this Exception exception)
        {
            // Only aggregates holding exactly one inner exception are unwrapped, recursively, so
            // nested single wrappers collapse. Aggregates with zero or several inner exceptions
            // are returned as they are.
            if (exception is AggregateException aggregateException && aggregateException.InnerExceptions.Count == 1)
            {
                return aggregateException.InnerException.UnwrapAggregateException();
            }

            return exception;
        }

        public static void UnwrapAndThrowAggregateException(this Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            if (exception is AggregateException aggregateException && aggregateException.InnerExceptions.Count == 1)
            {
                // The recursive call throws the innermost exception, so the Capture below is
                // reached only for a non-wrapping exception. ExceptionDispatchInfo keeps that
                // exception's original stack trace.
                aggregateException.InnerException.UnwrapAndThrowAggregateException();
            }

            ExceptionDispatchInfo.Capture(exception).Throw();
        }

        public static bool ContainsExceptionOfType(this Exception topLevelException, Type expectedType)
        {
            // Only the InnerException chain is walked, so the second and later inner exceptions of
            // an AggregateException are not visited.
            for (var currentException = topLevelException; currentException != null; currentException = currentException.InnerException)
            {
                if (expectedType.IsInstanceOfType(currentException))
                {
                    return true;
                }
            }

            return false;
        }

        public static T GetExceptionOfType<T>(this Exception topLevelException)
            where T : Exception
        {
            for (var currentException = topLevelException; currentException != null; currentException = currentException.InnerException)
            {
                // The outermost match wins. If nothing matches, the result is null.
                if (currentException is T expectedException)
                {
                    return expectedException;
                }
            }

            return null;
        }
    }
}
