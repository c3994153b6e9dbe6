namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for a class that has a command code.
    /// </summary>
    public interface IHasCommandCode
    {
        /// <summary>
        /// Gets the command code.
        /// </summary>
        byte CommandCode { get; }
    }
}
