/*
 * Nested shape roomJoin.temporaryUsername.roomName. Its only data is the room name string.
 */
namespace Telriria.Programmer.Core.Signaling.Model;

internal class MainRoomJoin
{
    public RoomJoin roomJoin { get; set; }

    internal class RoomJoin
    {
        public Testuser temporaryUsername { get; set; }
    }

    internal class Testuser
    {
        public string roomName { get; set; }
    }
}
