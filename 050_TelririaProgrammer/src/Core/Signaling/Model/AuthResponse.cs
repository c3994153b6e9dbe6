/*
 * Reply model with a connection id, keep-alive interval, server time, application name and ICE
 * server list. Its lowercase property names match the field names it is bound from.
 */
namespace Telriria.Programmer.Core.Signaling.Model;

internal class AuthResponse
{
    public RoomData roomData { get; set; }

    public Application application { get; set; }

    public string otohubrtcid { get; set; }

    public double stillAliveInterval { get; set; }

    public IceConfig iceConfig { get; set; }

    public long serverTime { get; set; }

    /// <summary>
    /// Has no members, so none of its fields are kept.
    /// </summary>
    internal class RoomData
    {
    }

    internal class Application
    {
        public string applicationName { get; set; }
    }

    internal class IceServer
    {
        public string urls { get; set; }

        public string username { get; set; }

        public string credential { get; set; }

        public override string ToString()
        {
            // Includes all three fields, the credential among them.
            return $"ICE Server url: {urls}, username: {username}, password: {credential}";
        }
    }

    internal class IceConfig
    {
        public List<IceServer> iceServers { get; set; }

        public override string ToString()
        {
            string ret = "";
            // Adds one newline-terminated line per server, so an empty list gives an empty string.
            iceServers.ForEach(s => ret += $"ICE Server: {s.urls} {s.username} {s.credential}\n");
            return ret;
        }
    }
}
