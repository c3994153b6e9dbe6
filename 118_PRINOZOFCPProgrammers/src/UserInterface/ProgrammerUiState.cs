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
        Disconnected = 7,
        ConnectionLost,
        Error,

        // The BLE device connection's names for the states the user interface shows: reaching the
        // aid, a link that dropped; and the state the communications manager leaves at the end of
        // a fitting
        Busy = Communicating,
        Fault = Error,
        TgoButtonDisabled = Off,
    }
}
