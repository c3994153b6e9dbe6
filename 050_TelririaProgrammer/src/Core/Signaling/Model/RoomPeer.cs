/*
 * Peer entry whose JSON names otohubrtcid, username and role map to RTCID, Username and Role.
 */
using System.Text.Json.Serialization;

namespace Telriria.Programmer.Core.Signaling.Model;

internal class RoomPeer
{
    [JsonPropertyName("otohubrtcid")] public string RTCID { get; set; }
    [JsonPropertyName("username")] public string Username { get; set; }
    [JsonPropertyName("role")] public string Role { get; set; }
}
