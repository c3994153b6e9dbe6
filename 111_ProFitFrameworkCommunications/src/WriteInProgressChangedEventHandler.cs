/*
 * Parameterless delegate that carries no data about the new write state.
 */
namespace ProFit.Framework.Communications
{
    public delegate void WriteInProgressChangedEventHandler();
}
