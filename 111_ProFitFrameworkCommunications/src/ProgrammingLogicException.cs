using System;

namespace ProFit.Framework.Communications;

/// <summary>
/// Thrown when a logical error in communications is found.
/// </summary>
public class ProgrammingLogicException : ApplicationException
{
    #region Type Declarations
    /// <summary>
    /// Internal, so outside callers can only raise General errors through the public constructor.
    /// </summary>
    internal enum LogicError
    {
        General,
        PreconditionAssertionFailure,
        PostConditionAssertionFailure,
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammingLogicException"/> class.
    /// </summary>
    /// <param name="context">The additional context.</param>
    public ProgrammingLogicException(string context)
        : this(LogicError.General, context)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammingLogicException"/> class.
    /// </summary>
    /// <param name="errorType">Type of the error.</param>
    /// <param name="context">The context.</param>
    internal ProgrammingLogicException(LogicError errorType, string context)
        : base(errorType + ": " + context)
    {
    }
    #endregion
}
