/*
 * Marks a fitting message's error: None for none, otherwise Unknown.
 */
namespace ProFit.RemoteProgramming.Enums
{
    public enum FittingErrorType
    {
        None,
        Unknown
    }
}
