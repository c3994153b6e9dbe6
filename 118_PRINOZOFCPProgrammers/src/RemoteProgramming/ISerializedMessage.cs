namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// A remote programming message kind with its serialized text.
    /// </summary>
    public interface ISerializedMessage
    {
        IMessageType MessageType { get; }

        string Data { get; }
    }
}
