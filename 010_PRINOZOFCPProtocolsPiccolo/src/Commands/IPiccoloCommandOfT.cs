namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// A command whose reply is decoded into T: the untyped command bytes plus the decoder of its reply.
    /// </summary>
    /// <typeparam name="T">The type of the decoded reply.</typeparam>
    public interface IPiccoloCommand<T> : IPiccoloCommand, ICanDecodeResponse<T>
    {
    }
}
