namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    /// <summary>
    /// The name the NOAHlink reports for itself.
    /// </summary>
    public class NoahLinkGetProgrammerNameCommand
    {
        public NoahLinkGetProgrammerNameCommand(string programmerName)
        {
            ProgrammerName = programmerName;
        }

        public string ProgrammerName { get; }
    }
}
