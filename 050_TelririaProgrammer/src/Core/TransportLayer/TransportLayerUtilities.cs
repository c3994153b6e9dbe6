/*
 * Maps a transport type to the base URL of its signaling service and to the RPC response deadline
 * used for it.
 */
using System;

namespace Telriria.Programmer.Core.TransportLayer
{
    internal sealed class TransportLayerUtilities
    {
        public static string GetBaseURL(TransportLayerType transportLayerType)
        {
            switch (transportLayerType)
            {
                case TransportLayerType.DevelopmentRemoteTransport:
                    return "https://signaling.dev.example";
                case TransportLayerType.StagingRemoteTransport:
                    return "https://signaling.staging.example";
                case TransportLayerType.ProductionRemoteTransport:
                    return "https://signaling.example";
                case TransportLayerType.LocalMockupTransport:
                    // The local mockup needs no server and gets an empty string, which is distinct
                    // from the null returned for unlisted types.
                    return "";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only production and local have explicit cases; development, staging and any other type
        /// fall through to the remote deadline below.
        /// </summary>
        public static TimeSpan GetRPCDeadlineTimeout(TransportLayerType transportLayerType)
        {
            switch (transportLayerType)
            {
                case TransportLayerType.ProductionRemoteTransport:
                    return Constants.RPCResponseDeadlineTimeoutRemoteTransport;

                case TransportLayerType.LocalMockupTransport:
                    return Constants.RPCResponseDeadlineTimeoutLocalTransport;
            }
            return Constants.RPCResponseDeadlineTimeoutRemoteTransport;
        }
    }
}
