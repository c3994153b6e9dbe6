/*
 * Lets a session send a typed message in one call. It serializes the message with the given
 * serializer, then passes the resulting type and data string to the session's own send method.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    public static class RemoteProgrammingSessionExtensions
    {
        public static async Task SendMessageAsync(this IRemoteProgrammingSession remoteProgrammingSession, IMessageSerializer serializer, ITypedMessage message)
        {
            ISerializedMessage serializedMessage = await serializer.SerializeAsync(message).ConfigureAwait(false);

            await remoteProgrammingSession.SendMessageAsync(serializedMessage.MessageType, serializedMessage.Data).ConfigureAwait(false);
        }
    }
}
