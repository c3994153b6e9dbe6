using System;

using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications;

/// <summary>
/// Provides data for events notifying changes in programmer availablity (as in hardware communications port).
/// </summary>
public class ProgrammerEventArgs : EventArgs
{
    /// <summary>
    /// Gets the programmer information.
    /// </summary>
    public IProgrammerInformation ProgrammerInformation { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgrammerEventArgs"/> class.
    /// </summary>
    /// <param name="programmerInformation">The changed programmer information.</param>
    public ProgrammerEventArgs(IProgrammerInformation programmerInformation)
    {
        // The value is stored as given, with no null check.
        ProgrammerInformation = programmerInformation;
    }
}
