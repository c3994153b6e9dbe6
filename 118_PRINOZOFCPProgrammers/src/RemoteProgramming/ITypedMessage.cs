namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// A remote programming message as an object, before serialization or after deserialization.
    /// </summary>
    public interface ITypedMessage
    {
        IMessageType MessageType { get; set; }
    }
}
