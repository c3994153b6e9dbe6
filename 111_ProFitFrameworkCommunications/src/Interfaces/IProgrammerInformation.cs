using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// This is an abstraction / wrapper around an FCP.Programmer that wraps up various useful information such as in the ProgrammerManagerUI.
/// </summary>
public interface IProgrammerInformation
{
    /// <summary>
    /// Return the actual physical programmer instance
    /// </summary>
    IProgrammer Programmer { get; }

    /// <summary>
    /// Serialized form of the programmer, kept alongside its display details.
    /// </summary>
    string SerializedProgrammer { get; }

    ProgrammerType ProgrammerType { get; }
    string DisplayName { get; }
    string InvariantName { get; }
    string ToolTip { get; }
    string Port { get; }
    string ProgrammerSubType { get; }
    bool IsWireless { get; }

    /// <summary>
    /// Opens a connection to this programmer; the operation can be cancelled.
    /// </summary>
    Task<IProgrammerConnection> OpenProgrammerAsync(CancellationToken cancellationToken = default);
}
