namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IMaximumMessageSizeCommand
    {
        /// <summary>
        /// The longest message, in bytes, that the programmer passes to a device at once.
        /// </summary>
        uint MaximumMessageSizeBytes { get; }
    }
}
