namespace PRINOZO.FCP.Programmers.UserInterface
{
    /// <summary>
    /// What a programmer shows its user for one side.
    /// </summary>
    public enum ProgrammerUiState
    {
        Off,
        Idle,
        Searching,
        ControlConnected,
        Connected,
        Communicating,
        Busy,
        Disconnected,
        ConnectionLost,
        Error,
        Fault,
        TgoButtonDisabled
    }
}
