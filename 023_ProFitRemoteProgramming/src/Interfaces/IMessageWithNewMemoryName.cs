/*
 * Adds a new memory name to a fitting message.
 */
namespace ProFit.RemoteProgramming.Interfaces
{
    public interface IMessageWithNewMemoryName : IFittingMessageBase
    {
        string NewMemoryName { get; set; }
    }
}
