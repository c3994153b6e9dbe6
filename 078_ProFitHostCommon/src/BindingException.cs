/*
 * Defines a serializable exception whose Information object holds diagnostic context: call stack,
 * time, logical operation stack, process and thread ids, and a timestamp. All of these values are
 * read-only once constructed.
 */
using System;

namespace ProFit.Host.Common;

[Serializable]
public sealed class BindingException : Exception
{
    #region Constructors and Destructors

    /// <summary>
    /// Only code in this assembly can create it; the information object is stored as given, with no
    /// null check.
    /// </summary>
    internal BindingException(string? message, BindingExceptionInformation information)
        : base(message)
    {
        this.Information = information;
    }

    #endregion Constructors and Destructors

    #region Public Properties

    public BindingExceptionInformation Information { get; }

    #endregion Public Properties
}

[Serializable]
public sealed class BindingExceptionInformation
{
    #region Constructors and Destructors

    /// <summary>
    /// Every value is supplied by the caller; the constructor only stores them, and none can change
    /// afterwards.
    /// </summary>
    internal BindingExceptionInformation(string callstack, DateTime datetime, string logicalOperationStack, int processId, int threadId, long timestamp)
    {
        this.Callstack = callstack;
        this.DateTime = datetime;
        this.LogicalOperationStack = logicalOperationStack;
        this.ProcessId = processId;
        this.ThreadId = threadId;
        this.Timestamp = timestamp;
    }

    #endregion Constructors and Destructors

    #region Public Properties

    public string Callstack { get; }
    public DateTime DateTime { get; }
    public string LogicalOperationStack { get; }
    public int ProcessId { get; }
    public int ThreadId { get; }
    /// <summary>
    /// Kept as a raw long alongside DateTime; nothing here gives it a unit or relates it to
    /// DateTime.
    /// </summary>
    public long Timestamp { get; }

    #endregion Public Properties
}
