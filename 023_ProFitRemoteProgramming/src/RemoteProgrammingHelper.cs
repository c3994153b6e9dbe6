using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using PRINOZO.Common.Logging;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Class RemoteProgrammingHelper.
    /// </summary>
    public static class RemoteProgrammingHelper
    { 
        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="callerMemberName">Name of the caller member - do not provide explicitly. System uses this to specify method name.</param>
        public static void LogInfo(string message, [CallerMemberName] string callerMemberName = null)
        {
            // Invariant formatting keeps the thread id free of culture specific digit grouping,
            // for example "RemoteProgramming (12) (Connect): started".
            var logText = FormattableString.Invariant($"RemoteProgramming ({Environment.CurrentManagedThreadId}) ({callerMemberName}): {message}");
            BasicLogManager.GetLogger(typeof(RemoteProgrammingHelper)).Info(logText);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception</param>
        /// <param name="callerMemberName">Name of the caller member - do not provide explicitly. System uses this to specify method name.</param>
        public static void LogError(string message, Exception exception, [CallerMemberName] string callerMemberName = null)
        {
            var logText = FormattableString.Invariant($"RemoteProgramming ({Environment.CurrentManagedThreadId}) ({callerMemberName}): {message}");
            BasicLogManager.GetLogger(typeof(RemoteProgrammingHelper)).Error(logText, exception);
        }

        /// <summary>
        /// Logs the error and throws an exception typeof TException
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="getException">The get exception.</param>
        /// <param name="callerMemberName">Name of the caller member - do not provide explicitly. System uses this to specify method name.</param>
        public static void LogErrorAndRaiseException(string message, Func<string, Exception> getException,
            [CallerMemberName] string callerMemberName = null)
        {
            // The exception is built from the same message so the log entry and the thrown
            // exception carry identical text.
            var exception = getException.Invoke(message);
            LogError(message, exception, callerMemberName);
            throw exception;
        }


        /// <summary>
        /// Null members are skipped, cycles are cut rather than throwing, and depth is capped at 10
        /// to keep verbose log lines bounded.
        /// </summary>
        static readonly JsonSerializerOptions _defaultOptions = new JsonSerializerOptions
        {
            WriteIndented = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            ReferenceHandler = ReferenceHandler.IgnoreCycles,
            MaxDepth = 10
        };


        /// <summary>
        /// Safety converter for logging purposes. Will by default only covert something to JSON if the
        /// application setting EnableVerboseRemoteProgrammingLogs is enabled.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public static string ToLogString(object obj, JsonSerializerOptions options = null)
        {
            // A missing setting counts as disabled, so nothing is serialized unless the setting is
            // explicitly true.
            var logRemoteProgrammingVerbose = AppConfigSettings.GetAppSettingBool("EnableVerboseRemoteProgrammingLogs") ?? false;
            if (!logRemoteProgrammingVerbose)
            {
                return "<verbose logging disabled>";
            }

            if (obj == null)
            {
                return "null";
            }

            var type = obj.GetType();

            // Simple values are written as plain text so strings do not gain JSON quotes and
            // escapes.
            if (type.IsPrimitive || obj is string || obj is decimal || obj is DateTime || obj is Guid || obj is TimeSpan)
            {
                return obj.ToString() ?? "null";
            }

            // Any serializer failure falls back to a reflective dump, and if that throws too, to
            // the type name and ToString so logging never throws.
            try
            {
                return JsonSerializer.Serialize(obj, options ?? _defaultOptions);
            }
            catch (Exception ex)
            {
                try
                {
                    return SafeDump(obj);
                }
                catch
                {
                    return $"{type.FullName}: {obj.ToString() ?? "<null>"} (serialize failed: {ex.GetType().Name})";
                }
            }
        }


        /// <summary>
        /// Defaults cap output at three levels, eight items per collection and 200 characters per
        /// string.
        /// </summary>
        static string SafeDump(object obj, int maxDepth = 3, int maxItems = 8, int maxStringLength = 200)
        {
            // Reference equality is needed so objects overriding Equals or GetHashCode are still
            // tracked as distinct instances for cycle detection.
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var sb = new StringBuilder();
            DumpValue(obj, sb, 0, maxDepth, maxItems, maxStringLength, seen);
            return sb.ToString();
        }

        static void DumpValue(object value, StringBuilder sb, int depth, int maxDepth, int maxItems, int maxStringLength, HashSet<object> seen)
        {
            if (value == null)
            {
                sb.Append("null");
                return;
            }

            var t = value.GetType();

            // Primitives & common structs: print via ToString
            if (t.IsPrimitive || value is decimal || value is DateTime || value is Guid || value is TimeSpan)
            {
                sb.Append(value.ToString());
                return;
            }

            // Strings: quote & truncate
            if (value is string s)
            {
                sb.Append('\"').Append(Truncate(s, maxStringLength)).Append('\"');
                return;
            }

            // Depth guard
            if (depth >= maxDepth)
            {
                sb.Append($"<{t.Name}>");
                return;
            }

            // Cycle guard for reference types
            if (!t.IsValueType && !seen.Add(value))
            {
                sb.Append($"<{t.Name} (cyclic)>");
                return;
            }

            // Enumerables: dump first N items, guard deferred enumeration
            if (value is IEnumerable enumerable)
            {
                sb.Append('[');
                int count = 0;
                foreach (var item in enumerable)
                {
                    // Example with maxItems 8: items one to eight are dumped, and the ninth item
                    // only adds a separator and an ellipsis before stopping.
                    if (count++ > 0) sb.Append(", ");
                    if (count > maxItems) { sb.Append("…"); break; }

                    // Protect against throwing enumerators
                    try { DumpValue(item, sb, depth + 1, maxDepth, maxItems, maxStringLength, seen); }
                    catch (Exception ex) { sb.Append($"<err:{ex.GetType().Name}>"); }
                }
                sb.Append(']');
                return;
            }

            // Plain object: public, instance, non-indexer properties
            sb.Append(t.Name).Append(" {");
            bool first = true;

            foreach (var prop in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Skip indexers to avoid TargetParameterCountException
                if (prop.GetIndexParameters().Length != 0)
                    continue;

                if (!first) sb.Append(", ");
                first = false;

                sb.Append(prop.Name).Append('=');
                object childVal;
                try
                {
                    childVal = prop.GetValue(value);
                }
                catch (TargetInvocationException tie)
                {
                    // Reflection wraps getter exceptions, so the inner exception type is reported
                    // when present.
                    sb.Append($"<getter-ex:{tie.InnerException?.GetType().Name ?? tie.GetType().Name}>");
                    continue;
                }
                catch (Exception ex2)
                {
                    sb.Append($"<getter-ex:{ex2.GetType().Name}>");
                    continue;
                }

                try
                {
                    DumpValue(childVal, sb, depth + 1, maxDepth, maxItems, maxStringLength, seen);
                }
                catch (Exception ex)
                {
                    sb.Append($"<err:{ex.GetType().Name}>");
                }
            }

            sb.Append('}');

            // Remove reference from seen so parallel branches can use it
            if (!t.IsValueType) seen.Remove(value);
        }

        static string Truncate(string s, int maxLen)
        {
            if (s == null) return null;
            // Example with maxLen 200: a 250 character string becomes its first 200 characters
            // plus an ellipsis.
            return s.Length <= maxLen ? s : s.Substring(0, maxLen) + "…";
        }

        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static ReferenceEqualityComparer Instance { get; } = new ReferenceEqualityComparer();
            private ReferenceEqualityComparer() { }
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            /// <summary>
            /// The runtime identity hash ignores any overridden GetHashCode, matching the reference
            /// comparison in Equals.
            /// </summary>
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj ?? throw new ArgumentNullException(nameof(obj)));
        }
    }
}
