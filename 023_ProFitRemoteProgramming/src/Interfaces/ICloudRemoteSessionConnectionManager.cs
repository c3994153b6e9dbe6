/*
 * Manages the connection to one remote session. The session is created from access keys, connected
 * with no arguments and disconnected asynchronously. Events report session start and loss, errors,
 * the remote client arriving and leaving, end requests, and reconnection changes as a bool.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.RemoteProgramming.Data.Interfaces;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudRemoteSessionConnectionManager : IDisposable
    {
        event EventHandler RemoteSessionStarted;
        event EventHandler RemoteSessionDisconnected;
        event EventHandler RemoteClientConnected;
        event EventHandler RemoteClientDisconnected;
        event EventHandler RemoteSessionError;

        event EventHandler EndRemoteSessionRequested;
        event EventHandler<bool> IsReconnectingChanged;

        bool IsRemoteClientConnected { get; }
        bool IsReconnecting { get; }

        ICloudRemoteDeviceConnectionManager RemoteDeviceConnectionManager { get; }

        void CreateRemoteSession(IRemoteSessionAccessKeys accessKeys);

        void ConnectToRemoteSession();

        Task DisconnectFromRemoteSessionAsync();

        Task ProcessRemoteDeviceDisconnectedMessageAsync(Side side);
    }

    /// <summary>
    /// Adds signal sending by type and data, visible only inside this assembly.
    /// </summary>
    internal interface ICloudRemoteSessionConnectionManagerInternal : ICloudRemoteSessionConnectionManager
    {
        Task SendSignalAsync(string type, string data);
    }
}
