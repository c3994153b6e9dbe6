using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// Turns typed messages into serialized ones and back.
    /// </summary>
    public interface IMessageSerializer
    {
        Task<ITypedMessage> DeserializeAsync(ISerializedMessage serializedMessage);

        Task<T> DeserializeAsync<T>(ISerializedMessage serializedMessage) where T : ITypedMessage;

        Task<ISerializedMessage> SerializeAsync(ITypedMessage typedMessage);
    }
}
