namespace Telriria.Programmer.Core.TransportLayer
{
    /// <summary>What a TransportLayerException reports.</summary>
    internal enum TransportLayerExceptionCode
    {
    }
}
