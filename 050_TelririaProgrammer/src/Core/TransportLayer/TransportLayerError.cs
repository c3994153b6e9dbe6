namespace Telriria.Programmer.Core.TransportLayer
{
    /// <summary>An error a transport layer reports instead of a value (see TLErrorOr).</summary>
    internal enum TransportLayerError
    {
    }
}
