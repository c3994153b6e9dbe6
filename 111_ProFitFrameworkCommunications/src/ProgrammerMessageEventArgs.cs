using System;

using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications;

/// <summary>
/// Provides data for events notifying changes in programmer messages.
/// </summary>
public class ProgrammerMessageEventArgs : EventArgs
{
    /// <summary>
    /// Gets the programmer type.
    /// </summary>
    public ProgrammerType ProgrammerType { get; }

    /// <summary>
    /// Gets the programmer message.
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammerMessageEventArgs"/> class.
    /// </summary>
    /// <param name="programmerType">The changed programmer type.</param>
    /// <param name="message">The changed programmer message.</param>
    public ProgrammerMessageEventArgs(ProgrammerType programmerType, string message)
    {
        // Both values are stored as given; a null message is not rejected.
        ProgrammerType = programmerType;
        Message = message;
    }
}
