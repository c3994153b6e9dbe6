using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace PRINOZO.FCP.Programmers.BLE.Remote.Programmer
{
    /// <summary>
    /// A programmer connection that reaches the hearing aids through a remote programming session.
    /// </summary>
    public interface IRemoteProgrammerConnection : IProgrammerConnection
    {
        bool IsOpen { get; }

        /// <summary>
        /// Attaches the connection to the session; only one session at a time.
        /// </summary>
        void Open(IRemoteProgrammingSession remoteProgrammingSession);
    }
}
