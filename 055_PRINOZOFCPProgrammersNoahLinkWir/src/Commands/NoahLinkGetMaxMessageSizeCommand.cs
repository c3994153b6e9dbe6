/*
 * Carries a maximum message size in bytes that is given at construction and never changes
 * afterwards.
 */
using PRINOZO.FCP.Programmers.Commands;

namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    public class NoahLinkGetMaxMessageSizeCommand : IMaximumMessageSizeCommand
    {
        public NoahLinkGetMaxMessageSizeCommand(uint maximumMessageSizeBytes)
        {
            MaximumMessageSizeBytes = maximumMessageSizeBytes;
        }

        public uint MaximumMessageSizeBytes { get; }
    }
}
