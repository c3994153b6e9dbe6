namespace ProFit.RemoteProgramming.Interfaces
{
    /// <summary>
    /// Sends the local fitting events to the remote side of the session until it is disposed.
    /// </summary>
    public interface IFittingEventHandler : IDisposable
    {
    }
}
