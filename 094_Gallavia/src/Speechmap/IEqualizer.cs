namespace Gallavia.Speechmap
{
    /// <summary>
    /// Handed to the mute and unmute callbacks of a measurement test; callers only pass it on.
    /// </summary>
    public interface IEqualizer
    {
    }
}
