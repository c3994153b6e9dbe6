namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// An open NOAHlink programmer, raising the programmer's own notices.
    /// </summary>
    public interface INoahLinkProgrammerConnection : IProgrammerConnection, INoahLinkEvents
    {
    }
}
