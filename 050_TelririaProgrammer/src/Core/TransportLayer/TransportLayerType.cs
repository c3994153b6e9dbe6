namespace Telriria.Programmer
{
    /// <summary>
    /// Which transport the programmer core talks to its peer through: a local named pipe, the local
    /// mock-up, or the remote WebRTC transport of one of the signaling environments.
    /// </summary>
    public enum TransportLayerType
    {
        Pipe,
        LocalMockupTransport,
        DevelopmentRemoteTransport,
        StagingRemoteTransport,
        ProductionRemoteTransport,
        ZenvaTecLocalMockup = LocalMockupTransport,
        ZenvaTecDevelopment = DevelopmentRemoteTransport,
        ZenvaTecStaging = StagingRemoteTransport,
        ZenvaTecProduction = ProductionRemoteTransport
    }
}
