namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands
{
    /// <summary>
    /// A command of the remote programmer, held in its command set.
    /// </summary>
    public interface IRemoteProgrammerCommand
    {
    }
}
