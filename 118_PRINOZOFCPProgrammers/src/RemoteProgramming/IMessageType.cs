namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// The kind of a remote programming message.
    /// </summary>
    public interface IMessageType
    {
        ParentType ParentType { get; }

        MessageSide Side { get; }

        string ChildType { get; }
    }
}
